namespace Torlara.Remote.AdServer
{
    /// <summary>
    /// Success is the default value of an unset HermesResponseCase.
    /// </summary>
    internal enum HermesResponseCase {
        Success,
        Fail,
        Timeout,
        NoInventory
    }
}
