/*
 * Fallback client for unlisted platforms; its InitSession only logs an error and leaves the
 * session unset.
 */
using System;
using UnityEngine;

namespace Torlara.Domain.Environment
{
	internal sealed class NullRuntimeClient : RuntimeClient
    {

        protected override void InitSession(String gameID)
        {
            Debug.LogError("Could not determine the runtime platform! The SDK will terminate");
        }
    }
}
