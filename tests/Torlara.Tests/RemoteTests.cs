using System.Diagnostics;
using System.Net;
using System.Threading;
using Torlara.Remote;
using Torlara.Tests.Jobs;
using Xunit;

namespace Torlara.Tests
{
    // The SDK's web calls in this process, through a proxy on a loopback port: the ad server stand-in, or a closed port.
    public class RemoteTests
    {
        public RemoteTests()
        {
            Sandbox.Ensure();
        }

        private static bool OnlineCheck(int proxyPort)
        {
            // DefaultWebProxy is process-wide, so every SDK web call goes to this port. With a
            // free port, nothing is listening there.
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + proxyPort);
            bool? online = null;
            ManualResetEvent done = new ManualResetEvent(false);
            MongoServerTest.Events.TestDoneHandler onDone = (result, test) => { online = result; done.Set(); };
            MongoServerTest.Events.OnTestDone += onDone;
            new MongoServerTest().CheckIfOnline();
            // This waits at most 10 s. If no answer came, online is still null and .Value throws,
            // which fails the test.
            done.WaitOne(10000);
            MongoServerTest.Events.OnTestDone -= onDone;
            return online.Value;
        }

        [Fact]
        public void OnlineCheckIsTrueWithTheServerAndFalseWithout()
        {
            GameRun run = new GameRun();
            run.StartServer();
            try
            {
                Assert.True(OnlineCheck(run.port));
            }
            finally
            {
                run.server.Kill();
            }
            Assert.False(OnlineCheck(GameRun.FreePort()));
        }

        [Fact]
        public void FailedCallAnswersOnceAndFreesTheClientForTheNextCall()
        {
            string unreachable = "http://127.0.0.1:" + GameRun.FreePort() + "/json";
            int firstAnswers = 0, secondAnswers = 0;
            // Both calls hit a closed port with a 1000 ms timeout. Pumping frames for 2.5 s runs
            // past both timeouts, so a duplicate answer or a blocked second call would show in the
            // counts.
            new WebCall.Builder(unreachable).Build().AwaitResponse((success, response) => Interlocked.Increment(ref firstAnswers), 1000);
            new WebCall.Builder(unreachable).Build().AwaitResponse((success, response) => Interlocked.Increment(ref secondAnswers), 1000);

            Stopwatch clock = Stopwatch.StartNew();
            while (clock.ElapsedMilliseconds < 2500)
            {
                UnityEngine.Engine.RunFrame(0.05f);
                Thread.Sleep(20);
            }

            Assert.Equal(new[] { 1, 1 }, new[] { firstAnswers, secondAnswers });
        }
    }
}
