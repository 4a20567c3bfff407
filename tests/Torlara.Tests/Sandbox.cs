using System;
using System.IO;
using Torlara.Domain.Ads;
using Torlara.Utils;
using Torlara.DataAccess;
using UnityEngine;
using Xunit;

// SDK and engine state is static: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Torlara.Tests
{
    // The SDK's local folders, under a fresh persistent data path, for the tests that run in this process.
    internal static class Sandbox
    {
        internal const string GameID = "unit-game";

        /// <summary>
        /// This runs once per process. A random temp folder keeps runs from sharing SDK files.
        /// </summary>
        static Sandbox()
        {
            Engine.PersistentDataPath = Path.Combine(Path.GetTempPath(), "torlara-tests-" + Path.GetRandomFileName());
            LocalPaths.EnsureLocalStructure(GameID);
        }

        /// <summary>
        /// This is empty on purpose: calling it forces the static constructor to run before a test
        /// touches the SDK.
        /// </summary>
        internal static void Ensure() { }

        internal static Campaign Campaign(string id, string extraFields = "", long? serverDate = null)
        {
            // serverDate defaults to the current Unix time. extraFields goes before the closing
            // brace, so it must begin with a comma.
            return Domain.Ads.Campaign.CreateFromJSONResponse("{\"success\": true, \"serverDate\": \"" + (serverDate ?? TimeManip.ToUnixTime(DateTime.UtcNow)) +
                "\", \"message\": \"" + id + "\", \"title\": \"Star Racer\", \"desc\": \"Race.\", \"category\": \"Racing\", \"rating\": \"4.5\"," +
                " \"iconUrl\": \"https://ads-server.example:9500/icons/icon.png\", \"appUrl\": \"http://apps.example/star\"" + extraFields + "}");
        }

        internal static void RunFrames(float seconds)
        {
            // Frames advance 0.05 s each, so RunFrames(2) gives about 40 frames.
            for (float elapsed = 0; elapsed < seconds; elapsed += 0.05f) Engine.RunFrame(0.05f);
        }
    }
}
