using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace PricelistMobile.Tests
{
    // The device program (stubs/Device) as a process with its own data folder: types commands and waits for screens,
    // the text from a "== Page" line to the "--" line.
    public sealed class DeviceRunner : IDisposable
    {
        readonly string[] asArguments;
        Process oProcess;
        readonly List<string> lstScreens = new List<string>();
        readonly StringBuilder oErrors = new StringBuilder();
        StringBuilder oCurrent;
        int iSeen;

        // The checkout (where PricelistMobile.sln is) and the build configuration that the tests run in.
        public static string Root { get; } = FindRoot(AppContext.BaseDirectory);
        /// <summary>
        /// This is the folder above the target framework folder: for a base of bin/Debug/net10.0/
        /// it is Debug. The device build is looked for under the same name.
        /// </summary>
        public static string Configuration { get; } = new DirectoryInfo(AppContext.BaseDirectory).Parent.Name;

        public string DataDir { get; }
        public string Screen { get; private set; } = "";

        public DeviceRunner(string sServer = null, params string[] asOptions)
        {
            DataDir = Directory.CreateTempSubdirectory("device").FullName;
            asArguments = new[] { "exec", Path.Combine(Root, "stubs", "Device", "bin", Configuration, "net10.0", "Device.dll"), "--data", DataDir }
                .Concat(sServer == null ? new string[0] : new[] { "--server", sServer }).Concat(asOptions).ToArray();
            Start();
        }

        // The app started again on the same device, with its data kept.
        public void Restart()
        {
            Send("quit");
            oProcess.WaitForExit();
            Start();
        }

        void Start()
        {
            var oInfo = new ProcessStartInfo("dotnet", asArguments) { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
            oProcess = Process.Start(oInfo);
            // Screens of the previous process stay in the list. Starting iSeen past them keeps
            // WaitFor from matching a screen printed before a restart.
            lock (lstScreens)
                iSeen = lstScreens.Count;
            oProcess.OutputDataReceived += (s, e) => OnLine(e.Data);
            oProcess.ErrorDataReceived += (s, e) => { lock (oErrors) oErrors.AppendLine(e.Data); };
            oProcess.BeginOutputReadLine();
            oProcess.BeginErrorReadLine();
        }

        static string FindRoot(string sFolder)
        {
            // This walks up one folder at a time. Past the file system root, GetDirectoryName
            // gives null and Path.Combine throws.
            return File.Exists(Path.Combine(sFolder, "PricelistMobile.sln")) ? sFolder : FindRoot(Path.GetDirectoryName(sFolder));
        }

        void OnLine(string sLine)
        {
            lock (lstScreens)
            {
                // A "== " line starts a new screen and drops an unfinished one. Lines outside a
                // screen, and the null that ends the stream, are not kept.
                if (sLine != null && sLine.StartsWith("== "))
                    oCurrent = new StringBuilder();
                oCurrent?.AppendLine(sLine);
                if (sLine == "--" && oCurrent != null)
                {
                    lstScreens.Add(oCurrent.ToString());
                    oCurrent = null;
                }
                // This wakes WaitFor on every line, not only on a finished screen; WaitFor checks
                // the list again and waits on.
                Monitor.PulseAll(lstScreens);
            }
        }

        public void Send(string sCommand)
        {
            // Screens already printed are skipped from here on, so only a screen that comes after
            // this command can answer it.
            lock (lstScreens)
                iSeen = lstScreens.Count;
            oProcess.StandardInput.WriteLine(sCommand);
        }

        // The first screen since the last command that holds every text; fails after the time limit.
        public string WaitFor(params string[] asTexts)
        {
            DateTime dtLimit = DateTime.Now.AddSeconds(30);
            lock (lstScreens)
            {
                while (true)
                {
                    string sFound = lstScreens.Skip(iSeen).FirstOrDefault(s => asTexts.All(s.Contains));
                    if (sFound != null)
                        return Screen = sFound;
                    // This gives up after 30 seconds, or sooner when a 500 ms wait passes without
                    // output and the process has ended. Monitor.Wait releases the lock so OnLine
                    // can add screens meanwhile.
                    if (DateTime.Now > dtLimit || !Monitor.Wait(lstScreens, 500) && oProcess.HasExited)
                        throw new TimeoutException("No screen with " + string.Join(", ", asTexts) + "; last:\n" + lstScreens.LastOrDefault() + oErrors);
                }
            }
        }

        // Taps the numbered line of the last screen waited for that holds the text.
        public void Tap(string sText)
        {
            // The tap number is the [n] at the start of the matching line. The text is escaped, so
            // it is matched literally.
            Match oMatch = Regex.Match(Screen, @"^\[(\d+)\] .*" + Regex.Escape(sText), RegexOptions.Multiline);
            if (!oMatch.Success)
                throw new InvalidOperationException("Nothing to tap with " + sText + " in:\n" + Screen);
            Send("tap " + oMatch.Groups[1].Value);
        }

        // Allows the storage permission when asked, types the user and the password into the login page and taps Login;
        // returns the first screen after it that holds every text.
        public string LogIn(string sUser, string sPassword, params string[] asExpected)
        {
            if (WaitFor("== LoginPage").Contains("permission question"))
            {
                Tap("allow");
                WaitFor("[3] button: Login");
            }
            Send("type 1 " + sUser);
            Send("type 2 " + sPassword);
            WaitFor("button: Login");
            Tap("button: Login");
            return WaitFor(asExpected);
        }

        // On "My Pricelist": Syncronize, yes, and the success message answered; returns the screen with the tiles.
        public string Synchronize(params string[] asExpected)
        {
            WaitFor("button: Syncronize");
            Ask("button: Syncronize", "Yes", "Pricelist received with success.");
            Tap("Ok");
            return WaitFor(asExpected);
        }

        // Taps the button, answers "Are you sure?", returns the first screen after it with every text.
        public string Ask(string sButton, string sAnswer, params string[] asExpected)
        {
            Tap(sButton);
            return Answer(sAnswer, asExpected);
        }

        // Answers the "Are you sure?" that the last touch asked; returns the first screen after it with every text.
        public string Answer(string sAnswer, params string[] asExpected)
        {
            WaitFor("alert: Information | Are you sure?");
            Tap(sAnswer);
            return WaitFor(asExpected);
        }

        public void Dispose()
        {
            if (!oProcess.HasExited)
                oProcess.Kill(true);
            oProcess.WaitForExit();
            // This deletes the data folder, so a test must read anything it needs from DataDir
            // before the runner is disposed.
            Directory.Delete(DataDir, true);
        }
    }
}
