using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Torlara.Tests.Jobs
{
    // Runs the example game as its own process, against the ad server stand-in on a free loopback port.
    internal class GameRun
    {
        internal const string StopServer = "#stop-server";
        private static readonly string built = AppDomain.CurrentDomain.BaseDirectory;
        private static readonly string root = Path.GetFullPath(Path.Combine(built, "../../../../.."));
        private static readonly string configuration = new DirectoryInfo(built).Parent.Name;

        internal readonly string DataFolder = Temporary();
        internal readonly string PersistentFolder = Temporary();
        internal readonly string GameID = "job-game";
        internal StringBuilder ServerOutput = new StringBuilder();
        internal StringBuilder GameOutput;
        internal Process server;
        internal int port;

        // The ad server's data: the shipped campaign with these fields changed, or no campaign at all.
        internal GameRun(Action<JObject> changeCampaign = null, bool hasCampaign = true)
        {
            string shipped = Path.Combine(root, "stubs/AdServer/data");
            File.Copy(Path.Combine(shipped, "icon.png"), Path.Combine(DataFolder, "icon.png"));
            JObject campaign = JObject.Parse(File.ReadAllText(Path.Combine(shipped, "campaign.json")));
            if (changeCampaign != null) changeCampaign(campaign);
            if (hasCampaign) File.WriteAllText(Path.Combine(DataFolder, "campaign.json"), campaign.ToString());
        }

        private static string Temporary()
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "torlara-job-" + Path.GetRandomFileName())).FullName;
        }

        internal string TorlaraFile(string name)
        {
            return Path.Combine(PersistentFolder, GameID, "torlara", name);
        }

        private Process Start(string exe, string arguments, StringBuilder output)
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(root, exe.Replace("CONFIG", configuration)) + "\" " + arguments)
            {
                UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true
            };
            info.EnvironmentVariables["http_proxy"] = "http://127.0.0.1:" + port;
            Process process = Process.Start(info);
            DataReceivedEventHandler collect = (sender, e) => { lock (output) output.AppendLine(e.Data); };
            process.OutputDataReceived += collect;
            process.ErrorDataReceived += collect;
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            return process;
        }

        private static void WaitFor(Func<bool> condition, string what)
        {
            Stopwatch clock = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(clock.Elapsed.TotalSeconds < 60, "Timed out waiting for " + what);
                Thread.Sleep(50);
            }
        }

        internal static int Count(StringBuilder output, string text)
        {
            lock (output)
            {
                string all = output.ToString();
                int count = 0;
                for (int at = all.IndexOf(text); at >= 0; at = all.IndexOf(text, at + 1)) count++;
                return count;
            }
        }

        // A loopback port that nothing listens on now.
        internal static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int free = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return free;
        }

        internal void StartServer()
        {
            port = FreePort();
            server = Start("stubs/AdServer/bin/CONFIG/net48/AdServer.exe", port + " \"" + DataFolder + "\"", ServerOutput);
            WaitFor(() => Count(ServerOutput, "listening") > 0, "the ad server stand-in");
        }

        // Plays the commands (StopServer stops the stand-in once the commands before it have started) until the game quits.
        internal string Play(params string[] commands)
        {
            StartServer();
            GameOutput = new StringBuilder();
            Process game = Start("example/bin/CONFIG/net48/Example.exe", GameID + " 3 \"" + PersistentFolder + "\"", GameOutput);
            try
            {
                int written = 0;
                foreach (string command in commands)
                {
                    if (command == StopServer)
                    {
                        WaitFor(() => Count(GameOutput, "> ") >= written, "the game's commands");
                        server.Kill();
                        continue;
                    }
                    game.StandardInput.WriteLine(command);
                    written++;
                }
                Assert.True(game.WaitForExit(90000), "The game did not quit:\n" + GameOutput);
                game.WaitForExit();
            }
            finally
            {
                if (!game.HasExited) game.Kill();
                if (!server.HasExited) server.Kill();
            }
            return GameOutput.ToString();
        }
    }
}
