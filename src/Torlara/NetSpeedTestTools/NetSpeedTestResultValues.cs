/*
 * Holds one speed test measurement (seconds, megabits downloaded, speed) and a success flag. The
 * constructor is private, so instances come only from the static factories or the operators. The +
 * and / operators let NetSpeedTestResource sum its successes and divide by the count to get an
 * average. ToString puts each value on its own line for logging.
 */
using System.Text;

namespace Torlara.NetSpeedTestTools
{
    internal class NetSpeedTestResultValues
    {
        internal float timeTaken, dataDownloadedInMB, speedInMbps;
        /// <summary>
        /// Defaults to true; only FailureValues and sums that include a failure make it false.
        /// </summary>
        internal bool success = true;
        private NetSpeedTestResultValues()
        {
        }

        internal static NetSpeedTestResultValues Success(float timeTaken, float dataDownloadedInMB, float speedInMbps)
        {
            return CreateResultValues(timeTaken, dataDownloadedInMB, speedInMbps, true);
        }

        internal static NetSpeedTestResultValues FailureValues()
        {
            return CreateResultValues(0, 0, 0, false);
        }

        /// <summary>
        /// A zero starting point for a running sum; success stays true so it does not turn the
        /// summed flag false.
        /// </summary>
        internal static NetSpeedTestResultValues EmptyValues()
        {
            return CreateResultValues(0, 0, 0, true);
        }

        private static NetSpeedTestResultValues CreateResultValues(float timeTaken, float dataDownloadedInMB, float speedInMbps, bool success)
        {
            NetSpeedTestResultValues values = new NetSpeedTestResultValues();
            values.timeTaken = timeTaken;
            values.dataDownloadedInMB = dataDownloadedInMB;
            values.speedInMbps = speedInMbps;
            values.success = success;
            return values;
        }

        public static NetSpeedTestResultValues operator +(NetSpeedTestResultValues a, NetSpeedTestResultValues b)
        {
            NetSpeedTestResultValues sum = new NetSpeedTestResultValues();
            // The flags are ANDed, so any failed operand makes the sum a failure; the numeric
            // fields are added field by field.
            sum.success = a.success && b.success;
            sum.timeTaken = a.timeTaken + b.timeTaken;
            sum.dataDownloadedInMB = a.dataDownloadedInMB + b.dataDownloadedInMB;
            sum.speedInMbps = a.speedInMbps + b.speedInMbps;
            return sum;

        }

        /// <summary>
        /// Divides each numeric field and copies success, e.g. {10, 40, 20} / 5 gives {2, 8, 4};
        /// dividing by 0 follows float rules and gives infinity or NaN.
        /// </summary>
        public static NetSpeedTestResultValues operator /(NetSpeedTestResultValues a, float b)
        {
            NetSpeedTestResultValues quotient = new NetSpeedTestResultValues();

            quotient.success = a.success;
            quotient.timeTaken = a.timeTaken / b;
            quotient.dataDownloadedInMB = a.dataDownloadedInMB / b;
            quotient.speedInMbps = a.speedInMbps / b;
            return quotient;
        }

        public override string ToString()
        {
            StringBuilder text = new StringBuilder();
            text.Append("Success : ").Append(success.ToString()).Append("\n")
                .Append("Time taken : ").Append(timeTaken.ToString()).Append("\n")
                .Append("Data Downloaded : ").Append(dataDownloadedInMB.ToString()).Append("\n")
                .Append("Speed in MBps : ").Append(speedInMbps.ToString());
            return text.ToString();
        }

    }
}
