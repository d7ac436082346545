/*
 * Checks the licence replies the program sends as nativeLicense calls. With no key, the status is
 * refused and carries this computer's code. Keys that are empty, malformed or wrongly signed are
 * refused with their reason and leave no licence file. Server operations pass on the server's
 * refusal or a connection error. Saving a .dst file asks for a licence first, while an empty batch
 * sends nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

public class LicenceTests
{
    [Fact]
    public void Status_WithoutAKey_IsInvalidAndCarriesThisComputersCode()
    {
        using (var app = new Uygulama())
        {
            app.Post("lisans");
            var o = app.NextLicense();
            Assert.Equal(false, o["gecerli"]);
            Assert.Equal("Lisans girilmemiş.", o["neden"]);
            Assert.Matches("^[A-HJ-NP-Z2-9]{4}(-[A-HJ-NP-Z2-9]{4}){3}$", (string)o["kod"]);
            Assert.Equal(false, o["yeni"]);
        }
    }

    [Fact]
    public void EnteringAKey_EmptyMalformedOrBadlySigned_IsRefusedWithItsReasonAndNotStored()
    {
        // A body and a 256-byte signature, both valid base64, so the key gets past the format
        // check and is refused only on its signature.
        string body = Convert.ToBase64String(Encoding.UTF8.GetBytes("1|42|Müşteri|ABCD-EFGH-JKLM-NPQR|yillik|2099-12-31|x"));
        string signature = Convert.ToBase64String(Enumerable.Repeat((byte)0x5A, 256).ToArray());
        var keys = new Dictionary<string, string> {
            { "", "Lisans girilmemiş." },
            { "ISK1-bozuk", "Lisans anahtarı bozuk ya da eksik kopyalanmış." },
            { "ISK1-" + body + "." + signature, "Lisans anahtarı geçersiz." } };
        using (var app = new Uygulama())
        {
            foreach (var k in keys)
            {
                app.Post("lisansgir\n" + k.Key);
                var o = app.NextLicense();
                // Unlike the plain status query, each entered key answers with o["yeni"] true.
                Assert.Equal(new object[] { false, k.Value, true }, new[] { o["gecerli"], o["neden"], o["yeni"] });
            }
            Assert.False(File.Exists(Path.Combine(app.Dir, "veri", "lisans.txt")));
        }
    }

    [Fact]
    public void ServerOperation_ReturnsTheServersRefusal_OrSaysItCannotConnect()
    {
        using (var sunucu = new LisansSunucusu())
        using (var app = new Uygulama(sunucu.Adres))
        {
            app.Post("lisans");
            string kod = (string)app.NextLicense()["kod"];
            app.Post("lisansapi\nsorgu\n{}");
            var reply = (Dictionary<string, object>)Uygulama.Args(app.Next(), "nativeLicenseApi")[1];
            Assert.Equal(false, reply["ok"]);
            Assert.Contains("'sorgu'", (string)reply["mesaj"]);
            Assert.Contains(kod, (string)reply["mesaj"]);
            // A refused reply must carry no "anahtar" field.
            Assert.False(reply.ContainsKey("anahtar"));
        }
        using (var app = new Uygulama())
        {
            app.Post("lisansapi\nsorgu\n{}");
            Assert.StartsWith("nativeLicenseApi(\"sorgu\",{\"ok\":false,\"mesaj\":\"Lisans sunucusuna bağlanılamadı.", app.Next());
        }
    }

    [Fact]
    public void DstSaving_AskForALicenceFirst_AndAnEmptyBatchDoesNothing()
    {
        using (var app = new Uygulama())
        {
            app.Post("save\nx.dst\nAAAA");
            Assert.Equal("Lisans girilmemiş.", app.NextLicense()["neden"]);
            Assert.Equal("nativeLicenseNeeded()", app.Next());
            app.Post("savemany\n[{\"name\":\"x.dst\",\"b64\":\"AAAA\"}]");
            Assert.Equal(false, app.NextLicense()["gecerli"]);
            Assert.Equal("nativeLicenseNeeded()", app.Next());
            // An empty batch sends no reply, so the next script must be libload's
            // nativeLibrary(null).
            app.Post("savemany\n[]");
            app.Post("libload");
            Assert.Equal("nativeLibrary(null)", app.Next());
        }
    }
}
