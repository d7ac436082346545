/*
 * Checks the font messages of the program started through Uygulama: fontlist reports TrueType and
 * OpenType entries of the current user's Fonts registry key, and fontget returns a file's bytes as
 * base64 in a nativeFont call, or an empty string when the file is unknown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Xunit;

public class FontTests
{
    const string FontsKey = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Fonts";

    [Fact]
    public void FontList_TakesTrueTypeAndOpenTypeOncePerFile_WithoutTheirSuffix_Sorted()
    {
        // ARMUT-TEST.OTF names the same file as armut-test.otf in another case, and the .fon entry
        // has neither suffix, so only two entries are expected.
        var entries = new Dictionary<string, string> {
            { "Zeytin Test (TrueType)", "zeytin-test.ttf" }, { "Armut Test (OpenType)", "armut-test.otf" },
            { "Armut Kopya Test (TrueType)", "ARMUT-TEST.OTF" }, { "Bitmap Test", "bitmap-test.fon" } };
        using (var key = Registry.CurrentUser.CreateSubKey(FontsKey))
            foreach (var e in entries) key.SetValue(e.Key, e.Value);
        try
        {
            using (var app = new Uygulama())
            {
                app.Post("fontlist");
                // Only files containing "-test." are compared, so fonts already on the machine
                // don't change the result.
                var list = ((object[])Uygulama.Json.DeserializeObject((string)Uygulama.Args(app.Next(), "nativeFontList")[0]))
                    .Cast<Dictionary<string, object>>().Where(f => ((string)f["file"]).ToLowerInvariant().Contains("-test."))
                    .Select(f => f["name"] + "=" + f["file"]);
                Assert.Equal(new[] { "Armut Test=armut-test.otf", "Zeytin Test=zeytin-test.ttf" }, list);
            }
        }
        finally
        {
            // Runs even when an assertion fails; DeleteValue with false does not throw for a value
            // that is already gone.
            using (var key = Registry.CurrentUser.OpenSubKey(FontsKey, true))
                foreach (var name in entries.Keys) key.DeleteValue(name, false);
        }
    }

    [Fact]
    public void FontGet_ServesTheEmbeddedFont_AndNothingForAnUnknownFile()
    {
        using (var app = new Uygulama())
        {
            app.Post("fontget\ngomulu/DejaVuSans.ttf");
            string b64 = Convert.ToBase64String(File.ReadAllBytes(Path.Combine(Uygulama.TestDir, "DejaVuSans.ttf")));
            Assert.Equal("nativeFont(\"gomulu/DejaVuSans.ttf\",'" + b64 + "')", app.Next());
            app.Post("fontget\nyok-boyle-bir-font.ttf");
            Assert.Equal("nativeFont(\"yok-boyle-bir-font.ttf\",'')", app.Next());
        }
    }
}
