namespace Torlara.Runtime.Info
{
    /// <summary>
    /// Session tagged with the Android runtime environment; it adds no behavior.
    /// </summary>
    internal class AndroidSession : ASession
    {
        internal AndroidSession(string gameID) : base(gameID, SDK.RuntimeEnvironment.Android)
        {
        }
    }
}
