/*
 * Picks the RuntimeClient subclass for the detected platform. Any environment without its own case
 * gets a NullRuntimeClient, whose InitSession only logs an error.
 */
using System;

namespace Torlara.Domain.Environment
{
    internal class RuntimeClientFactory
    {

        internal static RuntimeClient Create(SDK.RuntimeEnvironment environment)
        {
            switch (environment)
            {
                case SDK.RuntimeEnvironment.Android:
                    return new AndroidRuntimeClient();
                case SDK.RuntimeEnvironment.IOS:
                    return new IOSRuntimeClient();
                case SDK.RuntimeEnvironment.WinEditor:
                    return new WinEditorRuntimeClient();
                case SDK.RuntimeEnvironment.OSXEditor:
                    return new OSXEditorRuntimeClient();
                default: return new NullRuntimeClient();
            }
        }
    }
}
