/*
 * Checks a license key offline against embedded RSA public keys, binds it to a code derived from
 * this machine, and talks to a license server over JSON. Kontrol parses the key, tries each key in
 * AcikAnahtarlar on the signature, compares the machine code from BilgisayarKodu, rejects a clock
 * moved back against a registry value, and then checks the expiry date. Mevcut runs the same check
 * on the key that Kaydet stored in lisans.txt. Api posts JSON to the address from Adres and may
 * save a new https address from the reply into sunucu.txt for later calls. Both files live in
 * Klasor, or in the temp folder while Klasor is null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web.Script.Serialization;
using Microsoft.Win32;

// Lisans denetimi ve sunucu haberleşmesi.
//
// Lisans anahtarı, programda gömülü olan açık anahtarlarla denetlenir ve
// bu bilgisayarın koduna bağlıdır. Denetim sunucuya ulaşmadan yapılır.
internal static class Lisans
{
    private const string AcikAnahtar = "<RSAKeyValue><Modulus>o9btuMjHBVsbY1Snidv0EX32CeGobqMAMYDRGH6Ndt+37uSJdYUp+NFNKXfWbfS5sfl/PObqCNJWZN9mbECKZwUQ72XH789dtx85+iph5ObCzEK7W77j2zuXEvsB+elHzTU6b4pcQn4KNToOtGjv1mAcmdjWGSRv7VibI8Rtzcp6qSpCPoqho50G8CfMVNlDGepN4t14OPsO+LtLpU6RRgPBHEqzYLCuxxu00IAvh5XUhGIMCaYWlMQPk9Xc+y+O68g2PLIaLnZVjFM+ov2m3LPS8aLMI2NfXQksVgXkUlp0jNH9Sq+N3AC9T/nAA48r/9uirwKFSQ2CzQUyXGn97Q==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

    /// <summary>
    /// Subkey under HKEY_CURRENT_USER holding the XOR-masked last-seen time as string value "t".
    /// </summary>
    private const string RegYol = @"Software\RentaNia";

    public const string VarsayilanAdres = "https://designer.example/api/";

    /// <summary>
    /// Cache for BilgisayarKodu; once set, the registry and volume are not read again for the rest
    /// of the process.
    /// </summary>
    private static string kod;
    /// <summary>
    /// Must be set before any file access, otherwise lisans.txt and sunucu.txt go to the temp
    /// folder.
    /// </summary>
    public static string Klasor;

    /// <summary>
    /// Only the volume serial number output is used, read for the root of the system directory's
    /// drive.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("kernel32.dll", EntryPoint = "GetVolumeInformation", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
    private static extern bool GetVolumeInformation(string root, System.Text.StringBuilder name, int nameLen,
        out uint serial, out uint maxComp, out uint flags, System.Text.StringBuilder fs, int fsLen);

    /// <summary>
    /// Builds the machine code by hashing the MachineGuid with the system volume serial. A failed
    /// read leaves "" or 0 in its place, so the code stays stable but weaker instead of throwing.
    /// </summary>
    public static string BilgisayarKodu()
    {
        if (kod != null) return kod;
        string mg = "";
        try
        {
            using (RegistryKey k = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            using (RegistryKey c = k.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography"))
            {
                if (c != null) mg = (c.GetValue("MachineGuid") as string) ?? "";
            }
        }
        catch { }
        uint vs = 0;
        try
        {
            uint a, b;
            GetVolumeInformation(Path.GetPathRoot(Environment.SystemDirectory), null, 0, out vs, out a, out b, null, 0);
        }
        catch { }
        byte[] hash;
        using (SHA256 sh = SHA256.Create())
            hash = sh.ComputeHash(Encoding.UTF8.GetBytes("RentaNia|" + mg.ToUpperInvariant() + "|" + vs.ToString("X8")));
        const string harf = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
        StringBuilder sb = new StringBuilder();
        // Each of the first 16 hash bytes picks one of the 32 characters, with a dash every four
        // characters, giving XXXX-XXXX-XXXX-XXXX; for example byte 200 gives 200 % 32 = 8, which
        // is 'J'.
        for (int i = 0; i < 16; i++)
        {
            if (i > 0 && i % 4 == 0) sb.Append('-');
            sb.Append(harf[hash[i] % harf.Length]);
        }
        return kod = sb.ToString();
    }

    private static string Dosya { get { return Path.Combine(Klasor ?? Path.GetTempPath(), "lisans.txt"); } }

    public static string KayitliAnahtar()
    {
        try { return File.Exists(Dosya) ? File.ReadAllText(Dosya, Encoding.UTF8).Trim() : ""; }
        catch { return ""; }
    }

    public static void Kaydet(string anahtar)
    {
        File.WriteAllText(Dosya, anahtar.Trim(), new UTF8Encoding(false));
    }

    // ---- Saat geri alma tespiti ----
    //
    // Bilgisayarda son görülen tarih saklanır; saat belirgin biçimde geri alınmışsa
    // lisans reddedilir.
    private static DateTime SonGorulen()
    {
        try
        {
            using (RegistryKey k = Registry.CurrentUser.OpenSubKey(RegYol))
            {
                string v = (k == null) ? null : k.GetValue("t") as string;
                long ham;
                if (v != null && long.TryParse(v, out ham))
                    return new DateTime(ham ^ 0x5A17C0DEL, DateTimeKind.Utc);
            }
        }
        catch { }
        // MinValue means nothing is stored yet, so the first check always passes the rollback test
        // and then writes the current time.
        return DateTime.MinValue;
    }
    private static void SonGorulenYaz(DateTime t)
    {
        try
        {
            using (RegistryKey k = Registry.CurrentUser.CreateSubKey(RegYol))
                k.SetValue("t", (t.Ticks ^ 0x5A17C0DEL).ToString());
        }
        catch { }
    }

    /// <summary>
    /// Turns URL-safe base64 into standard base64 and restores padding; a 22-character part gets
    /// two '=' to reach 24.
    /// </summary>
    private static byte[] B64(string s)
    {
        s = s.Replace('-', '+').Replace('_', '/');
        while (s.Length % 4 != 0) s += '=';
        return Convert.FromBase64String(s);
    }

    /// <summary>
    /// Result of Kontrol: Gecerli stays false unless every step passes, and Neden carries the
    /// user-facing reason for the first failed step.
    /// </summary>
    public class Durum
    {
        public bool Gecerli;
        public int KalanGun;
        public string Neden = "";
        public string Plan = "";
        public string Musteri = "";
        public string LisansNo = "";
        public string Bitis = "";
        public string BilgisayarKodu = "";
    }

    public static Durum Kontrol(string anahtar)
    {
        Durum d = new Durum();
        d.BilgisayarKodu = BilgisayarKodu();
        // Line breaks and spaces are removed so a key pasted across several lines still parses.
        anahtar = (anahtar ?? "").Trim().Replace("\r", "").Replace("\n", "").Replace(" ", "");
        if (anahtar.Length == 0) { d.Neden = "Lisans girilmemiş."; return d; }
        string[] p;
        byte[] govde, imza;
        try
        {
            // Expected form is "ISK1-" followed by body and signature as two base64url parts
            // joined by a single dot; any other shape or bad base64 ends in the same "corrupt"
            // reason.
            if (!anahtar.StartsWith("ISK1-")) throw new Exception();
            p = anahtar.Substring(5).Split('.');
            if (p.Length != 2) throw new Exception();
            govde = B64(p[0]);
            imza = B64(p[1]);
        }
        catch { d.Neden = "Lisans anahtarı bozuk ya da eksik kopyalanmış."; return d; }

        bool imzaUygun = false;
        // A signature from any one embedded key is accepted; a key that fails to load is skipped
        // by the empty catch.
        foreach (string acikAnahtar in AcikAnahtarlar)
        {
            try
            {
                using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(new CspParameters(24)))
                {
                    rsa.PersistKeyInCsp = false;
                    rsa.FromXmlString(acikAnahtar);
                    if (rsa.VerifyData(govde, "SHA256", imza)) { imzaUygun = true; break; }
                }
            }
            catch { }
        }
        if (!imzaUygun)
        {
            d.Neden = "Lisans anahtarı geçersiz."; return d;
        }
        string[] a = Encoding.UTF8.GetString(govde).Split('|');
        // Body is UTF-8 text with pipe-separated fields: version "1", license number, customer,
        // machine code, plan, expiry. At least seven fields are required.
        if (a.Length < 7 || a[0] != "1") { d.Neden = "Lisans anahtarı bu sürümle uyumsuz."; return d; }
        d.LisansNo = a[1];
        d.Musteri = a[2];
        d.Plan = a[4];
        d.Bitis = a[5];
        if (!string.Equals(a[3], d.BilgisayarKodu, StringComparison.OrdinalIgnoreCase))
        {
            d.Neden = "Bu lisans başka bir bilgisayar için verilmiş."; return d;
        }
        DateTime gercek = DateTime.UtcNow;
        // The rollback check runs only after signature and machine match, so an invalid key never
        // updates the stored time.
        DateTime son = SonGorulen();
        // Son görülen tarih şimdiden 2 günden fazla ilerideyse saat geri alınmıştır.
        if (son > gercek.AddDays(2))
        {
            d.Neden = "Bilgisayarın tarihi geri alınmış görünüyor. Tarihi düzeltip programı yeniden açın."; return d;
        }
        // Son görülen tarihi ileri taşı.
        if (gercek > son) SonGorulenYaz(gercek);
        // A "suresiz" plan skips the date parsing entirely, so its Bitis field may hold anything.
        if (d.Plan == "suresiz") { d.Gecerli = true; d.KalanGun = 99999; return d; }
        DateTime bitis;
        if (!DateTime.TryParseExact(d.Bitis, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out bitis))
        { d.Neden = "Lisans anahtarı bozuk."; return d; }
        // Son gün kullanılabilir: bitiş gününde lisans hâlâ geçerli.
        d.KalanGun = (int)Math.Ceiling((bitis.AddDays(1) - DateTime.Now).TotalDays);
        // Because one day is added to the expiry date, at noon on the expiry day the result is
        // ceiling(0.5) = 1 and the key is still valid, while at noon the next day ceiling(-0.5)
        // gives 0 and it has expired.
        if (d.KalanGun <= 0) { d.KalanGun = 0; d.Neden = "Lisans süresi " + bitis.ToString("dd.MM.yyyy") + " tarihinde doldu."; return d; }
        d.Gecerli = true;
        return d;
    }

    public static Durum Mevcut()
    {
        return Kontrol(KayitliAnahtar());
    }

    // ---------------- Sunucu adresi ----------------

    private static string AdresDosyasi
    {
        get { return Path.Combine(Klasor ?? Path.GetTempPath(), "sunucu.txt"); }
    }

    public static string Adres()
    {
        try
        {
            string kayitli = File.Exists(AdresDosyasi) ? File.ReadAllText(AdresDosyasi).Trim() : "";
            // A saved address is used only if it starts with "http"; an empty, broken or
            // unreadable file falls back to VarsayilanAdres.
            if (kayitli.StartsWith("http")) return kayitli;
        }
        catch { }
        return VarsayilanAdres;
    }

    public static Dictionary<string, object> Api(string islem, Dictionary<string, object> veri)
    {
        string adres = Adres();
        if (string.IsNullOrEmpty(adres)) throw new InvalidOperationException("Lisans sunucusu henüz ayarlanmadı.");
        // TLS 1.2 is added to the process-wide protocols without clearing the ones already set.
        ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
        JavaScriptSerializer js = new JavaScriptSerializer();
        // This writes into the caller's dictionary, so "kod" and "surum" overwrite any keys the
        // caller put there under those names.
        veri["kod"] = BilgisayarKodu();
        veri["surum"] = "1";
        string ham;
        using (ZamanAsimliIstemci w = new ZamanAsimliIstemci())
        {
            w.Encoding = Encoding.UTF8;
            w.Headers[HttpRequestHeader.ContentType] = "application/json; charset=utf-8";
            // The operation name goes into the query string, using '&' if the address already has
            // a query and '?' if not.
            ham = w.UploadString(adres + (adres.Contains("?") ? "&" : "?") + "islem=" + Uri.EscapeDataString(islem),
                js.Serialize(veri));
        }
        Dictionary<string, object> sonuc = js.DeserializeObject(ham) as Dictionary<string, object>;
        if (sonuc == null) throw new Exception("Sunucudan anlaşılmayan yanıt geldi.");
        object yeni;
        // A new address is saved only if it is https and differs from the current one; a failed
        // write is ignored and the reply is still returned.
        if (sonuc.TryGetValue("adres", out yeni) && yeni is string && ((string)yeni).StartsWith("https://") && (string)yeni != adres)
        {
            try { File.WriteAllText(AdresDosyasi, (string)yeni); } catch { }
        }
        return sonuc;
    }

    private class ZamanAsimliIstemci : WebClient
    {
        protected override WebRequest GetWebRequest(Uri u)
        {
            WebRequest r = base.GetWebRequest(u);
            // Fifteen seconds in milliseconds; WebClient has no timeout setting of its own, so it
            // is set on each request here.
            r.Timeout = 15000;
            return r;
        }
    }

    // Programla gömülü açık anahtarlar; imza bunlardan biriyle doğrulanırsa kabul edilir.
    private static readonly string[] AcikAnahtarlar = new string[]
    {
        "<RSAKeyValue><Modulus>o9btuMjHBVsbY1Snidv0EX32CeGobqMAMYDRGH6Ndt+37uSJdYUp+NFNKXfWbfS5sfl/PObqCNJWZN9mbECKZwUQ72XH789dtx85+iph5ObCzEK7W77j2zuXEvsB+elHzTU6b4pcQn4KNToOtGjv1mAcmdjWGSRv7VibI8Rtzcp6qSpCPoqho50G8CfMVNlDGepN4t14OPsO+LtLpU6RRgPBHEqzYLCuxxu00IAvh5XUhGIMCaYWlMQPk9Xc+y+O68g2PLIaLnZVjFM+ov2m3LPS8aLMI2NfXQksVgXkUlp0jNH9Sq+N3AC9T/nAA48r/9uirwKFSQ2CzQUyXGn97Q==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>",
        "<RSAKeyValue><Modulus>68m7xZ9hxHzqfkOhGYHbBasmVH7ArcCLhM8gyZ89CkGAak3VSsQFumTiRcsv/IFyM6GwgOzIwPAPWbcaHvWMk8w4XlKXnXAKSnoi2nRPnV6Jvs8cJl8QVqCgvqW4D76iCnvAkI3FQPRqj4O/+tPGZ0g2/ttQsZasUj2KOcssUV6ysUJkZcv3HPPHyakvCv7jvGsnaUifdI57s9KYaxn1JtXZDy1AYnDY4e/UVtvR8YzT8gi7VAVmi2CuqNg5HxkzIBEN7v9iHIy4cecPxt9soBepNMeTSRjpF2XtMzQrjkH+lzWYz9VQ2816ncyjokT84rvZshOWJ30bnAeSFbqeeQ==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>"
    };
}
