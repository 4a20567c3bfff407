/*
 * OSX editor client whose InitSession creates an OSXEditorSession for the game ID.
 */
using System;
using Torlara.Runtime.Info;
using UnityEngine;
namespace Torlara.Domain.Environment
{
    sealed class OSXEditorRuntimeClient : RuntimeClient
    {

        protected override void InitSession(String gameID)
        {
            Debug.Log("Initializing OSX editor runtime client");
            session = new OSXEditorSession(gameID);
        }
    }
}
