/*
 * Hosts an HTML interface, embedded in the executable, inside a WebView2 control on a WinForms
 * window, and gives that page native services. Main resolves missing assemblies from embedded
 * resources before any WebView2 type is touched, then Run builds MainForm, whose Init picks a
 * writable working folder, extracts the loader, starts WebView2 and loads the embedded page. The
 * page sends plain-text web messages, which OnMessage dispatches on the UI thread to dialog,
 * library, font and license handlers. Replies go back by calling global script functions with
 * JSON-serialized arguments. The open, save and folder dialogs share lastDir, which is updated
 * only after a successful read or write.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Drawing;
using System.Collections.Generic;
using System.Text;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;

/// <summary>
/// Işık Designer — WebView2 tabanlı masaüstü uygulaması.
/// Arayüz (index.html) bu exe'nin içinde gömülüdür.
/// Bu dosya: pencereyi açar, webview'ü başlatır; dosya/klasör diyaloglarını,
/// kütüphaneyi, yazı tiplerini ve lisans işlemlerini arayüze sağlar.
/// </summary>

static class Program
{
    /// <summary>
    /// WinForms common dialogs and the WebView2 control need a single-threaded apartment on the UI
    /// thread.
    /// </summary>
    [STAThread]
    private static void Main(string[] args)
    {
        // Gömülü kütüphaneleri exe'nin kaynaklarından yükle.
        AppDomain.CurrentDomain.AssemblyResolve += delegate(object s, ResolveEventArgs e) {
            // The requested assembly's simple name becomes a resource name by appending ".dll", so
            // a request for "Microsoft.Web.WebView2.WinForms" looks for the resource
            // "Microsoft.Web.WebView2.WinForms.dll"; returning null lets normal resolution fail as
            // usual.
            string n = new AssemblyName(e.Name).Name + ".dll";
            byte[] b = Resource.Bytes(n);
            return b == null ? null : Assembly.Load(b);
        };
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
        // Only the first command-line argument is used, as a file to open once the page has
        // loaded.
        Run(args.Length > 0 ? args[0] : null);
    }

    /// <summary>
    /// Keeping Run out of Main means MainForm, and with it the WebView2 assemblies, are only
    /// requested after the AssemblyResolve handler above is attached.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void Run(string startFile)
    {
        Application.Run(new MainForm(startFile));
    }
}

static class Resource
{
    /// <summary>
    /// Returns null when the executable has no resource with this name; otherwise it returns the
    /// whole content.
    /// </summary>
    public static byte[] Bytes(string name)
    {
        using (Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream(name))
        {
            if (s == null) return null;
            byte[] b = new byte[s.Length];
            // Read may return fewer bytes than asked for, so the loop advances the offset until
            // the buffer is full.
            int o = 0;
            while (o < b.Length) o += s.Read(b, o, b.Length - o);
            return b;
        }
    }
}

class MainForm : Form
{
    const string AppTitle = "Işık Designer";
    readonly WebView2 web;
    /// <summary>
    /// The limit is raised because payloads carry whole files and fonts as base64 text, which can
    /// exceed the serializer's default maximum length.
    /// </summary>
    readonly JavaScriptSerializer json = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
    /// <summary>
    /// Consumed once, on the first completed navigation, and then cleared.
    /// </summary>
    string startFile;
    string lastDir = DefaultDir();
    /// <summary>
    /// Set on the first completed navigation so the silent background license query runs only once
    /// per window.
    /// </summary>
    bool sorgulandi;

    static string DefaultDir()
    {
        // Bilgisayarda standart sipariş klasörü varsa açılışta oradan başla; yoksa D sürücüsü.
        foreach (string d in new[] { @"D:\Isimlik Siparisleri", @"D:\" })
            if (Directory.Exists(d)) return d;
        // Null leaves the dialogs on their own default folder.
        return null;
    }

    public MainForm(string file)
    {
        startFile = file;
        Text = AppTitle;
        Size = new System.Drawing.Size(1280, 820);
        MinimumSize = new System.Drawing.Size(800, 560);
        StartPosition = FormStartPosition.CenterScreen;
        // If icon extraction fails, the window keeps its default icon.
        try { Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath); } catch { }

        web = new WebView2 { Dock = DockStyle.Fill };
        Controls.Add(web);
        // Init runs on Load so the window handle exists for BeginInvoke and as the owner of
        // message boxes.
        Load += delegate { Init(); };
        // Focus is moved into the page only once the core has been created.
        Activated += delegate { if (web.CoreWebView2 != null) web.Focus(); };
    }

    async void Init()
    {
        try
        {
            // Çalışma klasörü: önce exe'nin yanındaki "veri", yazılamıyorsa kullanıcı verisi klasörü.
            string dir = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "veri");
            // Writability probe: if creating the folder or writing the empty ".yaz" file throws, a
            // folder under local application data is used instead.
            try { Directory.CreateDirectory(dir); File.WriteAllText(Path.Combine(dir, ".yaz"), ""); }
            catch { dir = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "RentaNia"); Directory.CreateDirectory(dir); }

            Lisans.Klasor = dir;

            // Gömülü WebView2Loader.dll'i çalışma klasörüne çıkar.
            byte[] loaderBytes = Resource.Bytes("WebView2Loader.dll");
            string loaderPath = Path.Combine(dir, "WebView2Loader.dll");
            // The loader is rewritten only when it is missing or its size differs from the
            // embedded copy; a file of equal length is treated as current.
            if (!File.Exists(loaderPath) || new FileInfo(loaderPath).Length != loaderBytes.Length)
                File.WriteAllBytes(loaderPath, loaderBytes);
            // This must be set before CreateAsync so that the loader is taken from the working
            // folder.
            CoreWebView2Environment.SetLoaderDllFolderPath(dir);

            // A null browser folder means the installed runtime is used; browser profile data is
            // kept under the working folder's "WebView2" subfolder.
            var env = await CoreWebView2Environment.CreateAsync(null, Path.Combine(dir, "WebView2"));
            await web.EnsureCoreWebView2Async(env);
        }
        catch (Exception ex)
        {
            // Any failure above ends startup: the error is shown, the form closes, and none of the
            // handlers below are attached.
            MessageBox.Show(this,
                "Program başlatılamadı. Bilgisayarda Microsoft Edge WebView2 bileşeni olmayabilir.\n" +
                "Klasördeki Kurulum.exe dosyasını çalıştırın; eksik bileşeni otomatik kurar.\n\n" + ex.Message,
                AppTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
            Close();
            return;
        }

        var c = web.CoreWebView2;
        c.Settings.AreDefaultContextMenusEnabled = false;
        c.Settings.AreDevToolsEnabled = false;
        c.Settings.IsStatusBarEnabled = false;
        c.Settings.IsZoomControlEnabled = false;
        // With built-in dialogs off, the page's alert and confirm calls raise ScriptDialogOpening,
        // which OnDialog handles.
        c.Settings.AreDefaultScriptDialogsEnabled = false; // confirm() artık .NET diyaloğu

        c.ScriptDialogOpening += OnDialog;
        c.WebMessageReceived += OnMessage;
        c.NavigationCompleted += delegate {
            // This runs after every navigation; clearing startFile and checking sorgulandi limits
            // both actions to the first one.
            if (startFile != null) { SendFile(startFile); startFile = null; }
            if (!sorgulandi) { sorgulandi = true; LicenseApi("sorgu\n{}", true); }
        };

        // The embedded page is decoded as UTF-8 and loaded as a string, without any file or URL.
        c.NavigateToString(Encoding.UTF8.GetString(Resource.Bytes("index.html")));
    }

    // confirm() → standart Windows Evet/Hayır diyaloğu
    void OnDialog(object sender, CoreWebView2ScriptDialogOpeningEventArgs e)
    {
        // The deferral keeps the script waiting while the message box is shown after the event
        // returns; only a Yes answer calls Accept, so any other answer leaves confirm() returning
        // false.
        var deferral = e.GetDeferral();
        BeginInvoke(new Action(() =>
        {
            if (e.Kind == CoreWebView2ScriptDialogKind.Confirm)
            {
                if (MessageBox.Show(this, e.Message, AppTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                    e.Accept();
            }
            else
            {
                // Other dialog kinds get an information box, and Accept is not called.
                MessageBox.Show(this, e.Message, AppTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            web.Focus();
            deferral.Complete();
        }));
    }

    /// <summary>
    /// Each message is a command name, optionally followed by a newline and a payload; every
    /// Substring length equals the prefix length, for example "lisansgir\n" is 10 characters.
    /// "savemany\n" does not match "save\n" because its fifth character is 'm', and unknown
    /// commands are ignored.
    /// </summary>
    void OnMessage(object sender, CoreWebView2WebMessageReceivedEventArgs e)
    {
        // The string is read on the event thread; the handling is queued with BeginInvoke so
        // dialogs open after this event has returned.
        string msg = e.TryGetWebMessageAsString();
        BeginInvoke(new Action(() =>
        {
            if (msg == "open") OpenDialog();
            else if (msg.StartsWith("save\n")) SaveDialog(msg);
            else if (msg == "libload") LoadLibrary();
            else if (msg.StartsWith("libsave\n")) SaveLibrary(msg.Substring(8));
            else if (msg.StartsWith("savemany\n")) SaveMany(msg.Substring(9));
            else if (msg == "fontlist") SendFontList();
            else if (msg.StartsWith("fontget\n")) SendFont(msg.Substring(8));
            else if (msg == "lisans") SendLicense(Lisans.Mevcut(), false);
            else if (msg.StartsWith("lisansgir\n")) EnterLicense(msg.Substring(10));
            else if (msg.StartsWith("lisansapi\n")) LicenseApi(msg.Substring(10), false);
        }));
    }

    void OpenDialog()
    {
        using (var od = new OpenFileDialog())
        {
            od.Title = "Nakış dosyası aç";
            od.Filter = "Tajima DST (*.dst)|*.dst|Tüm dosyalar (*.*)|*.*";
            if (lastDir != null) od.InitialDirectory = lastDir;
            if (od.ShowDialog(this) == DialogResult.OK)
                SendFile(od.FileName);
        }
    }

    // Lisans yoksa dosya diyaloğu hiç açılmaz; arayüzde lisans ekranı açtırılır.
    bool LicenseOk()
    {
        // When the license is not valid, the page receives the status and is told to show its
        // license screen, and the caller stops.
        Lisans.Durum d = Lisans.Mevcut();
        if (d.Gecerli) return true;
        SendLicense(d, false);
        web.CoreWebView2.ExecuteScriptAsync("nativeLicenseNeeded()");
        return false;
    }

    void LicenseApi(string payload, bool sessiz)
    {
        // The payload is the operation name, then a newline, then JSON; it is split into at most
        // two parts so the JSON may itself contain newlines, and a missing part becomes "{}". For
        // example, "sorgu\n{}" gives islem "sorgu".
        string[] p = payload.Split(new char[]{'\n'}, 2);
        string islem = p[0], veriJson = p.Length > 1 ? p[1] : "{}";
        // Arka plan sorgusunda sunucu adresi yoksa hiçbir şey yapma.
        if (sessiz && string.IsNullOrEmpty(Lisans.Adres())) return;
        // The request runs on the thread pool; the result is marshalled back with BeginInvoke
        // because the WebView2 core must be called from the UI thread.
        System.Threading.ThreadPool.QueueUserWorkItem(delegate {
            Dictionary<string, object> sonuc = new Dictionary<string, object>();
            Lisans.Durum yeniDurum = null;
            try {
                // JSON that is not an object is treated as an empty set of parameters.
                var d = json.DeserializeObject(veriJson) as Dictionary<string, object> ?? new Dictionary<string, object>();
                sonuc = Lisans.Api(islem, d);
                object anahtar;
                if (sonuc.TryGetValue("anahtar", out anahtar) && anahtar is string) {
                    // Sunucudan gelen anahtar yalnızca geçerliyse ve mevcut lisanstan
                    // daha iyiyse (mevcut geçersiz, daha geç bitiş ya da denemeden
                    // başka plana geçiş) kaydedilir.
                    Lisans.Durum sunucudan = Lisans.Kontrol((string)anahtar);
                    Lisans.Durum mevcut = Lisans.Mevcut();
                    // Bitis is compared ordinally as text, so a key counts as later when its Bitis
                    // sorts after the current one character by character.
                    bool daha_iyi = sunucudan.Gecerli && (!mevcut.Gecerli
                        || string.CompareOrdinal(sunucudan.Bitis, mevcut.Bitis) > 0
                        || (sunucudan.Plan != mevcut.Plan && mevcut.Plan == "deneme"));
                    // A key that is valid but not better is dropped, and the server result is
                    // passed on unchanged.
                    if (daha_iyi) { Lisans.Kaydet((string)anahtar); yeniDurum = sunucudan; }
                    else if (!sunucudan.Gecerli) {
                        sonuc["ok"] = false;
                        sonuc["mesaj"] = "Sunucudan gelen lisans doğrulanamadı: " + sunucudan.Neden;
                    }
                }
            } catch (Exception ex) {
                // Any exception, including one from saving the key, marks the result as failed;
                // connection errors get a fixed message and all other errors show their own text.
                sonuc["ok"] = false;
                sonuc["mesaj"] = ex is System.Net.WebException
                    ? "Lisans sunucusuna bağlanılamadı. İnternet bağlantınızı kontrol edin."
                    : ex.Message;
            }
            BeginInvoke(new Action(delegate {
                // A status is pushed only when a better key was stored, flagged as new for
                // page-initiated calls; the silent query sends nothing else to the page.
                if (yeniDurum != null) SendLicense(yeniDurum, !sessiz);
                if (!sessiz)
                    web.CoreWebView2.ExecuteScriptAsync("nativeLicenseApi(" + json.Serialize(islem) + "," + json.Serialize(sonuc) + ")");
            }));
        });
    }

    void SendLicense(Lisans.Durum d, bool yeni)
    {
        // cevrimici tells the page whether a license server address is configured.
        var o = new Dictionary<string, object> {
            { "gecerli", d.Gecerli }, { "neden", d.Neden }, { "plan", d.Plan },
            { "musteri", d.Musteri }, { "no", d.LisansNo }, { "bitis", d.Bitis },
            { "kalan", d.KalanGun }, { "kod", d.BilgisayarKodu }, { "yeni", yeni },
            { "cevrimici", !string.IsNullOrEmpty(Lisans.Adres()) } };
        web.CoreWebView2.ExecuteScriptAsync("nativeLicense(" + json.Serialize(o) + ")");
    }

    // Elle girilen lisans anahtarı: önce doğrulanır, geçerliyse kaydedilir.
    void EnterLicense(string key)
    {
        Lisans.Durum d = Lisans.Kontrol(key);
        if (d.Gecerli) {
            // If saving fails, the key is reported as invalid with the save error as the reason;
            // the status is always sent flagged as new.
            try { Lisans.Kaydet(key); } catch (System.Exception e) { d.Gecerli = false; d.Neden = "Lisans kaydedilemedi: " + e.Message; }
        }
        SendLicense(d, true);
    }

    void SaveDialog(string msg)
    {
        // The message is "save", the suggested file name and the base64 data, each on its own
        // line.
        string[] p = msg.Split(new char[]{'\n'}, 3); // save \n ad \n base64
        string name = p[1];
        byte[] data = Convert.FromBase64String(p[2]);
        string ext = Path.GetExtension(name).ToLowerInvariant();
        // PNG, kütüphane (.json) ve proje (.talbetro) kaydı lisans gerektirmez.
        if (ext != ".png" && ext != ".json" && ext != ".talbetro" && !LicenseOk()) return;

        using (var sd = new SaveFileDialog())
        {
            sd.Title = ext == ".png" ? "Resim olarak kaydet" : (ext == ".json" ? "Kütüphaneyi kaydet" : (ext == ".talbetro" ? "Projeyi kaydet" : "DST olarak kaydet"));
            sd.Filter = ext == ".png" ? "PNG resmi (*.png)|*.png" : (ext == ".json" ? "Işık Designer kütüphanesi (*.json)|*.json" : (ext == ".talbetro" ? "Işık Designer projesi (*.talbetro)|*.talbetro" : "Tajima DST (*.dst)|*.dst"));
            sd.FileName = name;
            if (lastDir != null) sd.InitialDirectory = lastDir;
            // When the dialog is cancelled, nothing is written and the page is not told anything.
            if (sd.ShowDialog(this) != DialogResult.OK) return;

            try
            {
                File.WriteAllBytes(sd.FileName, data);
                // The folder is remembered only after the write succeeded.
                lastDir = Path.GetDirectoryName(sd.FileName);
                web.CoreWebView2.ExecuteScriptAsync("nativeSaved(" + json.Serialize(Path.GetFileName(sd.FileName)) + ")");
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, "Kaydedilemedi:\n" + ex.Message, AppTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }

    // -------- Kalıcı kütüphane (kutuphane\kutuphane.json) --------
    static string LibraryPath()
    {
        string dir = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "kutuphane");
        // Same writability probe as in Init, but the probe file is deleted; the path is recomputed
        // on every load and save.
        try { Directory.CreateDirectory(dir); File.WriteAllText(Path.Combine(dir, ".yaz"), ""); File.Delete(Path.Combine(dir, ".yaz")); }
        catch { dir = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "RentaNia", "kutuphane"); Directory.CreateDirectory(dir); }
        return Path.Combine(dir, "kutuphane.json");
    }

    void LoadLibrary()
    {
        string txt = null;
        try { string p = LibraryPath(); if (File.Exists(p)) txt = File.ReadAllText(p, Encoding.UTF8); }
        catch (Exception ex) { MessageBox.Show(this, "Kütüphane okunamadı:\n" + ex.Message, AppTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning); }
        // txt stays null when there is no file or it could not be read, and the page receives
        // null.
        web.CoreWebView2.ExecuteScriptAsync("nativeLibrary(" + json.Serialize(txt) + ")");
    }

    void SaveLibrary(string text)
    {
        try
        {
            string p = LibraryPath();
            string t = p + ".tmp";
            // The library is written to a temporary file first, without a BOM, so an interrupted
            // write does not damage the existing library.
            File.WriteAllText(t, text, new UTF8Encoding(false));
            // Replace swaps the new file in and keeps the previous one as "kutuphane.yedek.json";
            // on the first save the temporary file is simply moved into place.
            if (File.Exists(p)) File.Replace(t, p, Path.ChangeExtension(p, ".yedek.json"));
            else File.Move(t, p);
        }
        catch (Exception ex)
        {
            MessageBox.Show(this, "Kütüphane kaydedilemedi:\n" + ex.Message, AppTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    // -------- Kurulu yazı tipleri --------
    static string FontPath(string file)
    {
        // Kayıt defterindeki değer tam yol da olabilir.
        if (Path.IsPathRooted(file)) return file;
        // A relative registry entry is looked for in the system Fonts folder first; otherwise the
        // per-user fonts path is returned, even if no file exists there.
        string sys = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Fonts), file);
        if (File.Exists(sys)) return sys;
        return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"Microsoft\Windows\Fonts", file);
    }

    void SendFontList()
    {
        var list = new List<Dictionary<string, string>>();
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        // Machine entries are read before user entries, and seen drops later duplicates of the
        // same file name, ignoring case.
        foreach (var root in new[] { Microsoft.Win32.Registry.LocalMachine, Microsoft.Win32.Registry.CurrentUser })
        using (var key = root.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Fonts"))
        {
            if (key == null) continue;
            foreach (string name in key.GetValueNames())
            {
                string file = key.GetValue(name) as string;
                if (string.IsNullOrEmpty(file)) continue;
                string ext = Path.GetExtension(file).ToLowerInvariant();
                if (ext != ".ttf" && ext != ".otf") continue;
                if (!seen.Add(file)) continue;
                // For example, "Arial (TrueType)" is shown as "Arial".
                string display = name.Replace(" (TrueType)", "").Replace(" (OpenType)", "");
                list.Add(new Dictionary<string, string> { { "name", display }, { "file", file } });
            }
        }
        list.Sort((a, b) => string.Compare(a["name"], b["name"], StringComparison.CurrentCultureIgnoreCase));
        // The list is serialized twice: the inner call gives JSON text, and the outer call turns
        // that text into a script string literal that the page parses.
        web.CoreWebView2.ExecuteScriptAsync("nativeFontList(" + json.Serialize(json.Serialize(list)) + ")");
    }

    void SendFont(string file)
    {
        string b64 = "";
        // A name starting with "gomulu/" is read from the embedded resources; any failure or
        // missing resource leaves b64 empty, so the page receives ''.
        try { var bytes = file.StartsWith("gomulu/") ? Resource.Bytes(file) : File.ReadAllBytes(FontPath(file)); if (bytes != null) b64 = Convert.ToBase64String(bytes); } catch { }
        web.CoreWebView2.ExecuteScriptAsync("nativeFont(" + json.Serialize(file) + ",'" + b64 + "')");
    }

    void SaveMany(string payload)
    {
        // The payload is a JSON array of objects with "name" and "b64"; an empty array returns
        // before the license check, so it never opens the license screen.
        var arr = json.DeserializeObject(payload) as object[];
        if (arr == null || arr.Length == 0) return;
        if (!LicenseOk()) return;

        using (var fd = new FolderBrowserDialog())
        {
            fd.Description = arr.Length + " DST dosyasının kaydedileceği klasörü seçin";
            if (lastDir != null) fd.SelectedPath = lastDir;
            if (fd.ShowDialog(this) != DialogResult.OK) return;

            // Existing files are counted first, so a single question covers every overwrite.
            int existing = 0;
            foreach (var o in arr)
                if (File.Exists(Path.Combine(fd.SelectedPath, (string)((Dictionary<string, object>)o)["name"]))) existing++;
            if (existing > 0 && MessageBox.Show(this, existing + " dosya bu klasörde zaten var. Üzerine yazılsın mı?",
                    AppTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;

            try
            {
                // Files are written in order; if one fails, earlier files stay written, lastDir is
                // unchanged and an error is shown.
                foreach (var o in arr)
                {
                    var item = (Dictionary<string, object>)o;
                    File.WriteAllBytes(Path.Combine(fd.SelectedPath, (string)item["name"]), Convert.FromBase64String((string)item["b64"]));
                }
                lastDir = fd.SelectedPath;
                web.CoreWebView2.ExecuteScriptAsync("nativeSaved(" + json.Serialize(arr.Length + " dosya → " + fd.SelectedPath) + ")");
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, "Kaydedilemedi:\n" + ex.Message, AppTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }

    void SendFile(string path)
    {
        try
        {
            // If the read fails, the folder, the title and the page all stay unchanged.
            byte[] data = File.ReadAllBytes(path);
            string b64 = Convert.ToBase64String(data);
            lastDir = Path.GetDirectoryName(path);
            // The title becomes, for example, "a.dst - Işık Designer".
            Text = Path.GetFileName(path) + " - " + AppTitle;
            web.CoreWebView2.ExecuteScriptAsync("nativeOpen(" + json.Serialize(Path.GetFileName(path)) + ",'" + b64 + "')");
        }
        catch (Exception ex)
        {
            MessageBox.Show(this, "Dosya okunamadı:\n" + ex.Message, AppTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
