/*
 * Repeats single-download speed tests until enough successes are collected, then reports their
 * average. Each run creates a fresh executor, and its callback either adds a success to
 * resultValueSum and starts the next run, or retries after a failure while the total attempt count
 * stays below MaxFailCount + RequiredResultCount. The counters are static, so all instances share
 * them and each constructor call resets them.
 */
using System;
using UnityEngine;
using Torlara.Remote;

namespace Torlara.NetSpeedTestTools
{
    internal class NetSpeedTestResource
    {
        NetSpeedTestExecutor speedTestExecutor;

        static int attempts, resultCount;
        /// <summary>
        /// Starts as EmptyValues (zeros, success true), so summing successes keeps the flag true.
        /// </summary>
        NetSpeedTestResultValues resultValueSum = NetSpeedTestResultValues.EmptyValues();

        internal NetSpeedTestResource()
        {
            attempts = 0;
            resultCount = 0;
        }

        internal void RunSpeedTest(NetSpeedTestOptions netSpeedTestOptions, SpeedTestResult resultCallback)
        {
            attempts++;
            speedTestExecutor = new NetSpeedTestExecutor();
            speedTestExecutor.TestUsing(netSpeedTestOptions.DownloadLink, netSpeedTestOptions.MaxStagnantTime, new SpeedTestResult()
            {
                resultValues = (result) =>
                {
                    if (result.success)
                    {
                        resultCount++;
                        NetSpeedTestResultValues current = NetSpeedTestResultValues.Success(result.timeTaken, result.dataDownloadedInMB, result.speedInMbps);
                        resultValueSum += current;
                        Console.Log("Results received: " + current.ToString());
                        int requiredCount = netSpeedTestOptions.RequiredResultCount;
                        if (resultCount >= requiredCount)
                        {
                            // Averages over the required count, e.g. five runs whose speeds sum to
                            // 50 give 10.
                            NetSpeedTestResultValues finalAggregates = resultValueSum / requiredCount;
                            Console.Log("Average test metrics : " + (resultValueSum / requiredCount).ToString());
                            resultCallback.resultValues(finalAggregates);
                        }
                        else
                        {
                            // Successes start the next run without checking the attempt budget.
                            RunSpeedTest(netSpeedTestOptions, resultCallback);
                        }
                    }
                    else
                    {
                        // With the defaults 3 and 5, an eighth failed attempt reports failure,
                        // because attempts (8) is no longer below 8.
                        if (attempts < netSpeedTestOptions.MaxFailCount + netSpeedTestOptions.RequiredResultCount)
                        {
                            RunSpeedTest(netSpeedTestOptions, resultCallback);
                        }
                        else
                        {
                            Console.Log("Failed after " + netSpeedTestOptions.MaxFailCount + " attemps");
                            resultCallback.resultValues(NetSpeedTestResultValues.FailureValues());
                        }
                    }

                }
            });
        }
    }
}
