namespace Torlara.Runtime.Info
{
    /// <summary>
    /// Session tagged with the WinEditor runtime environment; it adds no behavior.
    /// </summary>
    internal class WinEditorSession : ASession
    {
        internal WinEditorSession(string gameID) : base(gameID, SDK.RuntimeEnvironment.WinEditor)
        {
        }
    }
}
