/*
 * Copies the server's data folder into a temporary one, picks a free loopback port, and starts the
 * server replacement with dotnet exec on that port and folder. The constructor returns once the
 * server has printed its "Now listening" line, and throws after 30 seconds otherwise; its console
 * lines keep gathering in Output. Tests read or change the copied JSON files between requests, and
 * Dispose kills the process and removes the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace PricelistMobile.Tests
{
    // The server replacement (stubs/PricelistServices) on 127.0.0.1 with a free port and its own copy of the data.
    public sealed class ServerRunner : IDisposable
    {
        readonly Process oProcess;
        readonly TaskCompletionSource<bool> oListening = new TaskCompletionSource<bool>();

        public string DataDir { get; }
        public string Address { get; }
        public string Output { get; private set; } = "";

        public ServerRunner(int iDelay = 0)
        {
            DataDir = Directory.CreateTempSubdirectory("server").FullName;
            CopyFolder(Path.Combine(DeviceRunner.Root, "stubs", "PricelistServices", "Data"), DataDir);
            // Port 0 lets the system choose a free port; the listener is stopped at once so the
            // server can bind it.
            TcpListener oListener = new TcpListener(IPAddress.Loopback, 0);
            oListener.Start();
            Address = "http://127.0.0.1:" + ((IPEndPoint)oListener.LocalEndpoint).Port;
            oListener.Stop();
            var oInfo = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
            // ArgumentList passes each argument on its own, so paths with spaces need no quoting.
            foreach (string sArgument in new[] { "exec", Path.Combine(DeviceRunner.Root, "stubs", "PricelistServices", "bin", DeviceRunner.Configuration, "net10.0", "PricelistServices.dll"), "--urls", Address, "--data", DataDir, "--delay", iDelay.ToString() })
                oInfo.ArgumentList.Add(sArgument);
            oProcess = Process.Start(oInfo);
            oProcess.OutputDataReceived += (s, e) =>
            {
                // Appends from the output event are serialized by a lock on the process object.
                lock (oProcess)
                    Output += e.Data + "\n";
                if (e.Data != null && e.Data.Contains("Now listening"))
                    oListening.TrySetResult(true);
            };
            oProcess.BeginOutputReadLine();
            oProcess.BeginErrorReadLine();
            if (!oListening.Task.Wait(TimeSpan.FromSeconds(30)))
                throw new TimeoutException("The server did not start:\n" + Output);
        }

        // A data file of the server's copy, to read or change between requests.
        public string DataFile(string sName)
        {
            return Path.Combine(DataDir, sName + ".json");
        }

        // Marks a user of the server's data locked, as the server's administrator does.
        public void Lock(string sUser)
        {
            string sUsers = File.ReadAllText(DataFile("users"));
            // Plain text replacement: for "mario" the text {"sUserName":"mario", becomes
            // {"sUserName":"mario","bLocked":true,; the closing quote keeps "mar" from matching
            // "mario", and a user written any other way is left as it was.
            File.WriteAllText(DataFile("users"), sUsers.Replace("{\"sUserName\":\"" + sUser + "\",", "{\"sUserName\":\"" + sUser + "\",\"bLocked\":true,"));
        }

        static void CopyFolder(string sFrom, string sTo)
        {
            foreach (string sFile in Directory.GetFiles(sFrom, "*", SearchOption.AllDirectories))
            {
                string sTarget = Path.Combine(sTo, Path.GetRelativePath(sFrom, sFile));
                Directory.CreateDirectory(Path.GetDirectoryName(sTarget));
                // File.Copy does not overwrite, and the fresh temporary folder holds none of the
                // files yet.
                File.Copy(sFile, sTarget);
            }
        }

        public void Dispose()
        {
            if (!oProcess.HasExited)
                oProcess.Kill(true);
            oProcess.WaitForExit();
            if (Directory.Exists(DataDir))
                Directory.Delete(DataDir, true);
        }
    }
}
