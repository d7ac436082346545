// Stand-in for Microsoft Edge's WebView2, which runs only on Windows. It shows no page: each line on
// standard input is what the page would post (a JSON string is a web message; {"confirm":"text"} or
// {"alert":"text"} is a script dialog), and each script the program runs is printed on standard output.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using System.Windows.Forms;

namespace Microsoft.Web.WebView2.Core
{
    public class CoreWebView2Environment
    {
        // The stand-in loads no native loader, so the folder is not needed.
        public static void SetLoaderDllFolderPath(string folderPath) { }

        /// <summary>
        /// Both folders are ignored and a finished environment comes back at once, whereas the real
        /// call locates the WebView2 runtime and prepares the user data folder.
        /// </summary>
        public static Task<CoreWebView2Environment> CreateAsync(string browserExecutableFolder, string userDataFolder)
        {
            return Task.FromResult(new CoreWebView2Environment());
        }
    }

    public class CoreWebView2Settings
    {
        public bool AreDefaultContextMenusEnabled { get; set; }
        public bool AreDevToolsEnabled { get; set; }
        public bool IsStatusBarEnabled { get; set; }
        public bool IsZoomControlEnabled { get; set; }
        public bool AreDefaultScriptDialogsEnabled { get; set; }
    }

    public enum CoreWebView2ScriptDialogKind { Alert, Confirm }

    public class CoreWebView2Deferral
    {
        readonly Action complete;
        internal CoreWebView2Deferral(Action complete) { this.complete = complete; }
        public void Complete() { complete(); }
    }

    public class CoreWebView2ScriptDialogOpeningEventArgs : EventArgs
    {
        internal bool Accepted;
        internal Action Completed;
        public CoreWebView2ScriptDialogKind Kind { get; internal set; }
        public string Message { get; internal set; }
        public void Accept() { Accepted = true; }
        /// <summary>
        /// Only completing this deferral prints the confirm result; the real control also reads the
        /// result when a handler returns without taking a deferral.
        /// </summary>
        public CoreWebView2Deferral GetDeferral() { return new CoreWebView2Deferral(Completed); }
    }

    public class CoreWebView2WebMessageReceivedEventArgs : EventArgs
    {
        readonly string message;
        internal CoreWebView2WebMessageReceivedEventArgs(string message) { this.message = message; }
        public string TryGetWebMessageAsString() { return message; }
    }

    public class CoreWebView2
    {
        static readonly object outLock = new object();
        readonly Control host;

        internal CoreWebView2(Control host) { this.host = host; }

        public CoreWebView2Settings Settings { get; } = new CoreWebView2Settings();

        public event EventHandler<CoreWebView2ScriptDialogOpeningEventArgs> ScriptDialogOpening;
        public event EventHandler<CoreWebView2WebMessageReceivedEventArgs> WebMessageReceived;
        public event EventHandler NavigationCompleted;

        /// <summary>
        /// The HTML is never shown or parsed here; the real control loads and renders it.
        /// </summary>
        public void NavigateToString(string htmlContent)
        {
            host.BeginInvoke(new Action(() =>
            {
                NavigationCompleted?.Invoke(this, EventArgs.Empty);
                new Thread(ReadInput) { IsBackground = true }.Start();
            }));
        }

        public Task<string> ExecuteScriptAsync(string javaScript)
        {
            Print(javaScript);
            // Every script gets "null" here, whereas the real call returns the script's result
            // encoded as JSON.
            return Task.FromResult("null");
        }

        static void Print(string line)
        {
            lock (outLock) { Console.Out.WriteLine(line); Console.Out.Flush(); }
        }

        void ReadInput()
        {
            var json = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
            string line;
            while ((line = Console.In.ReadLine()) != null)
            {
                if (line.Trim().Length == 0) continue;
                object o;
                try { o = json.DeserializeObject(line); }
                catch (ArgumentException) { Print("// not JSON: " + line); continue; }
                var dialog = o as Dictionary<string, object>;
                object text = null;
                if (o is string)
                    host.BeginInvoke(new Action(() => WebMessageReceived?.Invoke(this, new CoreWebView2WebMessageReceivedEventArgs((string)o))));
                else if (dialog != null && (dialog.TryGetValue("confirm", out text) || dialog.TryGetValue("alert", out text)))
                    host.BeginInvoke(new Action(() => OpenDialog(dialog.ContainsKey("confirm"), Convert.ToString(text))));
                else
                    Print("// not a page message: " + line);
            }
        }

        void OpenDialog(bool confirm, string message)
        {
            var e = new CoreWebView2ScriptDialogOpeningEventArgs
            {
                Kind = confirm ? CoreWebView2ScriptDialogKind.Confirm : CoreWebView2ScriptDialogKind.Alert,
                Message = message
            };
            e.Completed = () => { if (confirm) Print("confirm=" + (e.Accepted ? "true" : "false")); };
            ScriptDialogOpening?.Invoke(this, e);
        }
    }
}

namespace Microsoft.Web.WebView2.WinForms
{
    using Microsoft.Web.WebView2.Core;

    public class WebView2 : Control
    {
        public CoreWebView2 CoreWebView2 { get; private set; }

        public Task EnsureCoreWebView2Async(CoreWebView2Environment environment)
        {
            if (CoreWebView2 == null) CoreWebView2 = new CoreWebView2(this);
            return Task.FromResult(0);
        }
    }
}
