/*
 * iOS client whose InitSession creates an IOSSession for the game ID.
 */
using System;
using Torlara.Runtime.Info;

namespace Torlara.Domain.Environment
{
    internal sealed class IOSRuntimeClient : RuntimeClient
    {
        protected override void InitSession(String gameID)
        {
            Console.Log("Initializing ios runtime client");
            session = new IOSSession(gameID);
        }
    }
}
