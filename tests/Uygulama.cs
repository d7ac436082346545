using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web.Script.Serialization;
using Xunit;

// Every test drives the same X display and keyboard, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The built program, copied into a fresh folder and started with mono as a user would. Page messages go
/// to its standard input; the scripts it runs come back on its standard output.
/// </summary>
sealed class Uygulama : IDisposable
{
    public static readonly string TestDir = AppDomain.CurrentDomain.BaseDirectory;
    public static readonly JavaScriptSerializer Json = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
    public readonly string Dir = Path.Combine(Path.GetTempPath(), "isik-" + Guid.NewGuid().ToString("N"));
    readonly Process process;
    readonly BlockingCollection<string> lines = new BlockingCollection<string>();

    /// <param name="sunucu">the licence server address for veri/sunucu.txt; by default a local port where nothing listens</param>
    public Uygulama(string sunucu = null, string arg = null)
    {
        Directory.CreateDirectory(Path.Combine(Dir, "veri"));
        File.Copy(Path.Combine(TestDir, "IsikDesigner.exe"), Path.Combine(Dir, "IsikDesigner.exe"));
        File.WriteAllText(Path.Combine(Dir, "veri", "sunucu.txt"), sunucu ?? "http://127.0.0.1:" + FreePort() + "/");
        var info = new ProcessStartInfo("mono", "IsikDesigner.exe" + (arg == null ? "" : " \"" + arg + "\""))
        {
            WorkingDirectory = Dir, UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true,
            StandardOutputEncoding = System.Text.Encoding.UTF8
        };
        process = Process.Start(info);
        process.OutputDataReceived += (s, e) => { if (e.Data != null) lines.Add(e.Data); };
        process.BeginOutputReadLine();
    }

    public static int FreePort()
    {
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    /// <summary>What the page would post: a message string, or a dialog object.</summary>
    public void Post(object message)
    {
        process.StandardInput.WriteLine(Json.Serialize(message));
        process.StandardInput.Flush();
    }

    /// <summary>The next script the program runs.</summary>
    public string Next(int seconds = 30)
    {
        string line;
        Assert.True(lines.TryTake(out line, seconds * 1000), "no reply from the program");
        return line;
    }

    /// <summary>The arguments of a call such as nativeLicense({...}), read as JSON.</summary>
    public static object[] Args(string script, string function)
    {
        Assert.StartsWith(function + "(", script);
        return (object[])Json.DeserializeObject("[" + script.Substring(function.Length + 1, script.Length - function.Length - 2) + "]");
    }

    public Dictionary<string, object> NextLicense()
    {
        return (Dictionary<string, object>)Args(Next(), "nativeLicense")[0];
    }

    /// <summary>
    /// Waits for a window with this title (more than <paramref name="already"/> of them), types the text into it
    /// and presses the key, as a user answers a dialog.
    /// </summary>
    public static void Answer(string title, string text = null, string key = "Return", int already = 0)
    {
        // xdotool matches bytes, so each non-ASCII letter of the title matches anything.
        string pattern = "^" + Regex.Replace(Regex.Escape(title), @"[^\x00-\x7f]", ".*") + "$";
        string[] windows = new string[0];
        for (int i = 0; i < 150 && windows.Length <= already; i++)
        {
            Thread.Sleep(200);
            windows = Xdotool("search --name \"" + pattern + "\"").Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
        }
        Assert.True(windows.Length > already, "no window " + title);
        Thread.Sleep(500);
        Xdotool("windowfocus --sync " + windows.Last());
        if (text != null) Xdotool("key ctrl+a type --delay 20 \"" + text + "\"");
        Xdotool("key " + key);
    }

    static string Xdotool(string args)
    {
        using (var p = Process.Start(new ProcessStartInfo("xdotool", args) { UseShellExecute = false, RedirectStandardOutput = true }))
        {
            string o = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return o;
        }
    }

    public void Dispose()
    {
        try { process.Kill(); process.WaitForExit(); } catch (InvalidOperationException) { }
        try { Directory.Delete(Dir, true); } catch (IOException) { }
    }
}
