// The game's part: what a game does with the Torlara SDK, on the Unity engine stand-in, driven by typed commands.
// Usage: Example.exe GAME_ID PLATFORM [PERSISTENT_DATA_FOLDER]
// Commands, one a line on standard input: status, click, wait N, pause, resume, level, quit.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Torlara.Runtime.Display;
using UnityEngine;

namespace TorlaraExample
{
    internal class Program
    {
        /// <summary>
        /// Placeholder texture that every billboard starts with; the status command compares the
        /// billboard's current texture against this same instance to tell "default" from "ad".
        /// </summary>
        private static readonly Texture2D defaultTexture = new Texture2D(1, 1);
        private static Renderer billboard;

        private static void Main(string[] args)
        {
            Engine.PersistentDataPath = Path.GetFullPath(args.Length > 2 ? args[2] : "persistent");
            Torlara.Console.Enable();
            Torlara.Events.OnCampaignFetched += () => Console.WriteLine("Event: OnCampaignFetched");
            Torlara.Events.OnCampaignCached += () => Console.WriteLine("Event: OnCampaignCached");
            Torlara.Events.OnCampaignNotAvailable += () => Console.WriteLine("Event: OnCampaignNotAvailable");
            MakeBillboard();
            // args[0] is the game id and args[1] the platform as an integer; a missing argument or
            // a non-numeric platform throws here, before any frame runs.
            Torlara.TorlaraHelper.Instance.Create(args[0], int.Parse(args[1]));

            ConcurrentQueue<string> commands = new ConcurrentQueue<string>();
            // Console.ReadLine blocks, so a separate thread reads input into the queue while the
            // main loop keeps running frames; as a background thread it does not keep the process
            // alive after the loop ends.
            new Thread(() => { string line; while ((line = Console.ReadLine()) != null) commands.Enqueue(line); }) { IsBackground = true }.Start();

            Stopwatch clock = Stopwatch.StartNew();
            float waitUntil = 0;
            string command;
            while (!Engine.QuitRequested)
            {
                // The argument is how far the wall clock is ahead of Time.time: 1.25 s elapsed
                // with Time.time at 1.23 gives 0.02.
                Engine.RunFrame((float)clock.Elapsed.TotalSeconds - Time.time);
                // At most one command is taken per frame, and none before waitUntil: after "wait
                // 2" at Time.time 5, commands stay queued until Time.time reaches 7.
                if (Time.time >= waitUntil && commands.TryDequeue(out command)) waitUntil = Time.time + Run(command.Trim());
                Thread.Sleep(10);
            }
            Console.WriteLine("The game quit.");
        }

        private static void MakeBillboard()
        {
            GameObject billboardObject = new GameObject("billboard");
            billboard = billboardObject.AddComponent<Renderer>();
            billboard.material.mainTexture = defaultTexture;
            billboardObject.AddComponent<AdDisplay>();
        }

        // Runs one command; gives how many seconds of frames to run before the next.
        private static float Run(string command)
        {
            Console.WriteLine("> " + command);
            // This splits on single spaces, so "wait" with no number throws when words[1] is read,
            // and an empty line reaches the default case.
            string[] words = command.Split(' ');
            switch (words[0])
            {
                case "status":
                    Console.WriteLine("Status: ready=" + Torlara.SDK.IsCampaignReady() + " title=" + Torlara.SDK.GetClickableAdTitle() +
                        " rating=" + Torlara.SDK.GetClickableAdRating() + " category=" + Torlara.SDK.GetClickableAdCategory() +
                        " description=" + Torlara.SDK.GetClickableAdDescription() + " texture=" + (Torlara.SDK.GetClickableAdTexture() != null) +
                        " state=" + Torlara.SDK.GetSDKState() + " billboard=" +
                        (!billboard.enabled ? "hidden" : billboard.material.mainTexture == defaultTexture ? "default" : "ad"));
                    return 0;
                case "click": Torlara.SDK.AdClicked(); return 0;
                case "wait": return float.Parse(words[1]);
                case "pause": Engine.Pause(true); return 0;
                case "resume": Engine.Pause(false); return 0;
                case "level": Engine.LoadLevel(); MakeBillboard(); return 0;
                case "quit": Torlara.TorlaraHelper.Instance.QuitGame(); return 0;
                default: Console.WriteLine("Unknown command: " + command); return 0;
            }
        }
    }
}
