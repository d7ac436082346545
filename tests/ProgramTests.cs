/*
 * Drives the built program through Uygulama and xdotool. It covers opening a file given on the
 * command line or chosen in the open dialog, saving a PNG image and a project through save dialogs
 * without a licence, keeping the library with a backup of the previous save, and answering a page
 * confirm dialog. Window titles passed to Uygulama.Answer pick the dialog to answer, and each
 * result is read back as the next script the program prints.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

public class ProgramTests
{
    /// <summary>
    /// 515 bytes of i*7 kept to the low byte, so i = 37 gives 259 and stores 3.
    /// </summary>
    static readonly byte[] Dst = Enumerable.Range(0, 515).Select(i => (byte)(i * 7)).ToArray();

    [Fact]
    public void StartWithAFile_OpensItAndQueriesTheLicenceServerSilently()
    {
        using (var sunucu = new LisansSunucusu())
        {
            string file = Path.Combine(Path.GetTempPath(), "baslangic-" + Guid.NewGuid().ToString("N") + ".dst");
            File.WriteAllBytes(file, Dst);
            try
            {
                using (var app = new Uygulama(sunucu.Adres, file))
                {
                    Assert.Equal("nativeOpen(\"" + Path.GetFileName(file) + "\",'" + Convert.ToBase64String(Dst) + "')", app.Next());
                    Uygulama.Answer(Path.GetFileName(file) + " - Işık Designer", key: "Escape");
                    // The log is polled for up to 100 × 100 ms before the query request is
                    // asserted.
                    for (int i = 0; i < 100 && !sunucu.Log.Any(l => l.Contains("islem=sorgu")); i++) Thread.Sleep(100);
                    Assert.Contains(sunucu.Log, l => l.Contains("POST /?islem=sorgu"));
                    // The background query shows nothing: the next reply is the one asked for.
                    app.Post("libload");
                    Assert.Equal("nativeLibrary(null)", app.Next());
                }
            }
            finally { File.Delete(file); }
        }
    }

    [Fact]
    public void Open_SendsTheChosenFile_AndAnUnreadableFileOnlyShowsABox()
    {
        using (var app = new Uygulama(arg: "/yok/olmayan.dst"))
        {
            // With already: 1, Answer waits for a second window with exactly this title, so it
            // answers the box about the unreadable path rather than a window that is already
            // present.
            Uygulama.Answer("Işık Designer", already: 1);
            File.WriteAllBytes(Path.Combine(app.Dir, "desen.dst"), Dst);
            app.Post("open");
            Uygulama.Answer("Nakış dosyası aç", Path.Combine(app.Dir, "desen.dst"));
            Assert.Equal("nativeOpen(\"desen.dst\",'" + Convert.ToBase64String(Dst) + "')", app.Next());
        }
    }

    [Fact]
    public void SavePngAndProject_WritesTheBytesWithoutALicence()
    {
        using (var app = new Uygulama())
        {
            app.Post("save\nresim.png\n" + Convert.ToBase64String(Dst));
            Uygulama.Answer("Resim olarak kaydet", Path.Combine(app.Dir, "resim.png"));
            Assert.Equal("nativeSaved(\"resim.png\")", app.Next());
            Assert.Equal(Dst, File.ReadAllBytes(Path.Combine(app.Dir, "resim.png")));

            // Bytes 123 and 125 are the characters { and }, so the project file reads back as {}.
            app.Post("save\nis.talbetro\n" + Convert.ToBase64String(new byte[] { 123, 125 }));
            Uygulama.Answer("Projeyi kaydet", Path.Combine(app.Dir, "is.talbetro"));
            Assert.Equal("nativeSaved(\"is.talbetro\")", app.Next());
            Assert.Equal("{}", File.ReadAllText(Path.Combine(app.Dir, "is.talbetro")));
        }
    }

    [Fact]
    public void Library_IsEmptyAtFirst_ThenKeepsTheLastTextAndThePreviousAsBackup()
    {
        using (var app = new Uygulama())
        {
            app.Post("libload");
            Assert.Equal("nativeLibrary(null)", app.Next());
            app.Post("libsave\n[{\"name\":\"bir\"}]");
            app.Post("libsave\n[{\"name\":\"iki\"}]");
            app.Post("libload");
            // The library text comes back as a JSON string literal, so its quotes are escaped.
            Assert.Equal("nativeLibrary(\"[{\\\"name\\\":\\\"iki\\\"}]\")", app.Next());
            Assert.Equal("[{\"name\":\"bir\"}]", File.ReadAllText(Path.Combine(app.Dir, "kutuphane", "kutuphane.yedek.json")));
        }
    }

    [Fact]
    public void PageConfirm_IsTrueOnlyOnYes()
    {
        using (var app = new Uygulama())
        {
            app.Post(new { confirm = "Silinsin mi?" });
            Uygulama.Answer("Işık Designer", already: 1);
            Assert.Equal("confirm=true", app.Next());
            app.Post(new { confirm = "Silinsin mi?" });
            // Tab moves focus before Return, and the reply must then be confirm=false.
            Uygulama.Answer("Işık Designer", key: "Tab Return", already: 1);
            Assert.Equal("confirm=false", app.Next());
        }
    }
}
