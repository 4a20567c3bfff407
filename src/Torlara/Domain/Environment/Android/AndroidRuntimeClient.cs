/*
 * Android client whose InitSession creates an AndroidSession for the game ID, which the shared
 * RuntimeClient flow then uses.
 */
using System;
using Torlara.Runtime.Info;


namespace Torlara.Domain.Environment
{
    internal sealed class AndroidRuntimeClient : RuntimeClient
    {
        protected override void InitSession(String gameID)
        {
            Console.Log("Initializing android client...");
            Console.Log("Creating TORLARA session...");
            session = new AndroidSession(gameID);
        }
    }
}
