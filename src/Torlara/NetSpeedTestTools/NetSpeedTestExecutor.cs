/*
 * Runs one timed download of a URL and reports either its throughput or a failure through a
 * SpeedTestResult callback. TestUsing resets the state, wires the WebClient events, then starts
 * both the async download and a polling enumerator wrapped in a Task. The WebClient handlers only
 * write shared fields (bytesDownloaded, isDone, completionResults). The callback is called from
 * the polling loop, which reads those fields once a second, or directly from StartTestDownload
 * when the download cannot be started. The loop also reports failure when the byte count has not
 * changed for maxStarvationTime checks in a row.
 */
using System;
using System.Net;
using System.Collections;
using Torlara.Utils;
using UnityEngine;

namespace Torlara.NetSpeedTestTools
{
    internal class NetSpeedTestExecutor
    {

        WebClient webClient;

        /// <summary>
        /// Built from the AssertProgress enumerator in PrepareForTest and started in
        /// StartTestDownload; TerminateResources stops it.
        /// </summary>
        Task assertProgressTask;
        double bytesDownloaded;
        DateTime testStartTime, testEndTime;
        float stagnantTime, maxStarvationTime;
        SpeedTestResult resultCallback;
        NetSpeedTestResultValues completionResults;

        bool isDone;

        internal void TestUsing(string url, float maxStagnantTime, SpeedTestResult resultCallback)
        {
            this.resultCallback = resultCallback;
            maxStarvationTime = maxStagnantTime;
            PrepareForTest();
            SetupListeners();
            StartTestDownload(url);
        }

        private void PrepareForTest()
        {
            bytesDownloaded = 0;
            stagnantTime = 0;
            isDone = false;
            webClient = new WebClient();
            testStartTime = new DateTime();
            assertProgressTask = new Task(AssertProgress());
        }

        private void SetupListeners()
        {
            webClient.DownloadDataCompleted += DownloadDataCompleted;
            webClient.DownloadProgressChanged += DownloadProgressChanged;
            webClient.Disposed += Disposed;
        }

        private void DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            bytesDownloaded += e.BytesReceived;

        }

        private void DownloadDataCompleted(object sender, DownloadDataCompletedEventArgs e)
        {
            
            if (e.Error == null)
            {
                testEndTime = DateTime.Now;
                // Elapsed milliseconds divided by 1000 gives seconds, e.g. 2500 ms becomes 2.5.
                float timeTaken = (float)(testEndTime - testStartTime).TotalMilliseconds / 1000.0f;
                // Bytes times 8 gives bits, and dividing by 1024*1024 gives megabits: 1,048,576
                // bytes gives 8.0, and over 2.5 s the next line gives 3.2 Mbps.
                float dataDownloadedInMB = (e.Result.Length * 8.0f) / (1024.0f * 1024.0f);
                float speedInMbps = dataDownloadedInMB / timeTaken;
                isDone = true;
                completionResults = NetSpeedTestResultValues.Success(timeTaken, dataDownloadedInMB, speedInMbps);
                return;
            }
            else
            {
                completionResults = NetSpeedTestResultValues.FailureValues();
                isDone = true;
            }

        }


        private void Disposed(object sender, EventArgs e)
        {
            isDone = false;
            completionResults = NetSpeedTestResultValues.FailureValues();
        }

        private void StartTestDownload(string url)
        {
            // The poller starts before the download, so stall counting begins with the first
            // second.
            assertProgressTask.Start();
            try
            {
                webClient.DownloadDataAsync(new Uri(url));
                testStartTime = DateTime.Now;
            }
            catch
            {
                // Reached when the URL cannot be parsed into a Uri or the download cannot be
                // started; the failure goes to the callback at once.
                Console.Log("Offline, failed");
                resultCallback.resultValues(NetSpeedTestResultValues.FailureValues());
            }

        }

        IEnumerator AssertProgress()
        {
            double lastBytesDownloaded = 0;
            while (true)
            {
                yield return new WaitForSeconds(1);

                // The completion handler only sets the flag, so the result is delivered here, from
                // the polling loop, on the next one-second tick.
                if (isDone)
                {
                    resultCallback.resultValues(completionResults);
                    TerminateResources();
                }
                else
                {
                    // Compares against the count seen one tick earlier; each unchanged tick adds
                    // one second, so with maxStarvationTime 5, five quiet ticks in a row end the
                    // test as failed.
                    if (bytesDownloaded == lastBytesDownloaded)
                    {
                        stagnantTime++;
                        Console.Log("Download starving for : " + stagnantTime + " seconds");
                        if (stagnantTime >= maxStarvationTime)
                        {
                            resultCallback.resultValues(NetSpeedTestResultValues.FailureValues());
                            TerminateResources();
                        }
                    }
                    else
                    {
                        // Any new bytes reset the stall count, so only consecutive quiet seconds
                        // count.
                        stagnantTime = 0;
                        Console.Log("Downloaded : " + (bytesDownloaded / 1000.0f) + " KB");
                    }

                    lastBytesDownloaded = bytesDownloaded;
                }
            }

        }

        private void TerminateResources()
        {
            // The guard lets TerminateResources be called more than once without error.
            if (assertProgressTask != null && assertProgressTask.Running)
            {
                assertProgressTask.Stop();
            }
        }
    }
}
