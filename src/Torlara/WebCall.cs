/*
 * Describes one HTTP form post, built with Builder and sent through the shared WebClientResource
 * queue. AwaitResponse queues a job that, once it is given the WebClient, posts the values with
 * UploadValuesAsync and starts a timeout Timer. Either the timer or the completion handler reports
 * to the callback, disposes the client and the timer, and returns the token so the next queued
 * request can run. A stubbed call returns without sending anything.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Text;
using System.Timers;
using UnityEngine;

namespace Torlara
{
    internal class WebCall
    {
        private string apiPath;
        private NameValueCollection values;
        private string id;
        private bool isStub;
        private string stubResponse;

        private float stubResponseDelay = 1f;

        public class Builder
        {
            public string apiPath;

            public NameValueCollection values;

            public bool isStub;
            public string stubResponse;

            public Builder(string apiPath)
            {
                this.apiPath = apiPath;
                values = new NameValueCollection();
            }

            public Builder AddParam(string name, string value)
            {
                values.Add(name, value);
                return this;
            }

            /// <summary>
            /// With no argument, the stub response defaults to "STUB_RESPONSE".
            /// </summary>
            public Builder EnableStub(string stubResponse = "STUB_RESPONSE")
            {
                isStub = true;
                this.stubResponse = stubResponse;
                return this;
            }

            public Builder DisableStub()
            {
                isStub = false;
                stubResponse = "";
                return this;
            }

            public WebCall Build()
            {
                return new WebCall(this);
            }
        }

        private WebCall(Builder builder)
        {
            apiPath = builder.apiPath;
            values = builder.values;
            isStub = builder.isStub;
            stubResponse = builder.stubResponse;
            id = UnityEngine.Random.Range(1000, 9999).ToString();
        }

        public void AwaitResponse(Action<bool, string> callback, float timeout = 10000f)
        {
            // For a stubbed call the callback is never invoked.
            if (isStub) return;
            WebClientResource.Instance.Request(
                (wc, token) =>
                {
                    // The interval is in milliseconds, so the default 10000 allows ten seconds.
                    var t = new Timer(timeout);
                    // System.Timers.Timer raises Elapsed on a thread-pool thread, so a timeout
                    // callback does not run on Unity's main thread.
                    t.Elapsed += (sender, e) =>
                    {
                        wc.Terminate();
                        t.Terminate();
                        token.Return();
                        callback(false, "Request timed out after " + timeout + " ms");
                    };

                    wc.UploadValuesCompleted += (sender, args) =>
                    {
                        // Cancellation comes from the timeout path terminating the client; that
                        // path has already reported to the callback.
                        if (args.Cancelled) return;
                        if (args.Error.IsNotNull())
                        {
                            wc.Terminate();
                            t.Terminate();
                            token.Return();
                            callback(false, args.Error.Message);
                            return;
                        }

                        try
                        {
                            // The catch also covers exceptions thrown by the callback itself,
                            // which then receives a second call with false and the message.
                            callback(true, Encoding.UTF8.GetString(args.Result));
                        }
                        catch (Exception e)
                        {
                            callback(false, e.Message);
                        }

                        wc.Terminate();
                        t.Terminate();
                        token.Return();
                    };
                    // UploadValuesAsync sends a POST with form-encoded values, and its completion
                    // raises UploadValuesCompleted.
                    wc.UploadValuesAsync(new Uri(apiPath), values);
                    t.Start();
                    
                });
        }

        private IEnumerator StubResponseWithDelay(Action<bool, string> callback, float delay)
        {
            yield return new WaitForSeconds(delay);
            callback(true, stubResponse);
        }
    }
}
