/*
 * Wraps the callback that receives a speed test's final NetSpeedTestResultValues.
 */
using System;

namespace Torlara.NetSpeedTestTools
{
    internal class SpeedTestResult
    {
        internal Action<NetSpeedTestResultValues> resultValues;
    }

    
}
