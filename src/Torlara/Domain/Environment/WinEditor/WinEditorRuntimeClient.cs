/*
 * Windows editor client whose InitSession creates a WinEditorSession for the game ID, used by the
 * shared RuntimeClient flow.
 */
using System;
using Torlara.Runtime.Info;

namespace Torlara.Domain.Environment
{
    sealed class WinEditorRuntimeClient : RuntimeClient
    {
        protected override void InitSession(String gameID)
        {
            Console.Log("Initializing editor mock client...");
            Console.Log("Creating TORLARA session...");
            session = new WinEditorSession(gameID);
        }
    }
}
