namespace Torlara.Runtime.Info
{
    /// <summary>
    /// Session tagged with the iOS runtime environment; it adds no behavior.
    /// </summary>
    internal class IOSSession : ASession
    {
        internal IOSSession(string gameID) : base(gameID, SDK.RuntimeEnvironment.IOS)
        {
        }
    }
}
