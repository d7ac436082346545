using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;

/// <summary>The licence server stand-in of stubs/, on a free local port. Its request log is kept.</summary>
sealed class LisansSunucusu : IDisposable
{
    public readonly string Adres;
    public readonly ConcurrentQueue<string> Log = new ConcurrentQueue<string>();
    readonly Process process;

    public LisansSunucusu()
    {
        int port = Uygulama.FreePort();
        Adres = "http://127.0.0.1:" + port + "/";
        process = Process.Start(new ProcessStartInfo("python3", "lisans_sunucusu.py " + port)
        {
            WorkingDirectory = Uygulama.TestDir, UseShellExecute = false, RedirectStandardError = true
        });
        process.ErrorDataReceived += (s, e) => { if (e.Data != null) Log.Enqueue(e.Data); };
        process.BeginErrorReadLine();
        // Up to 100 tries 100 ms apart give the server about ten seconds to listen before the
        // constructor throws.
        for (int i = 0; i < 100; i++)
        {
            try { using (new TcpClient("127.0.0.1", port)) return; }
            catch (SocketException) { Thread.Sleep(100); }
        }
        throw new IOException("the licence server stand-in did not start");
    }

    public void Dispose()
    {
        process.Kill();
        process.WaitForExit();
    }
}
