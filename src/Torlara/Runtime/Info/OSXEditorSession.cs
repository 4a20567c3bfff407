namespace Torlara.Runtime.Info
{
    /// <summary>
    /// Session tagged with the OSXEditor runtime environment; it adds no behavior.
    /// </summary>
    internal class OSXEditorSession : ASession
    {
        internal OSXEditorSession(string gameID) : base(gameID, SDK.RuntimeEnvironment.OSXEditor)
        {
        }
    }
}
