using DorsaLor.Util;
using StubServer;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

// The tests share the program's static state (store, sign-in, current competition): run them one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DorsaLor.Tests
{
    /// <summary>
    /// Starts the stand-in event server once, on the port of the tests' ServerUrl setting.
    /// </summary>
    static class TestServer
    {
        static EventServer server;

        public static void Start()
        {
            if (server == null)
            {
                server = new EventServer(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.json"));
                server.Start(new Uri(ConfigUtil.ReadAppConfig("ServerUrl")).Port);
            }
        }

        public static void Stop()
        {
            if (server != null)
            {
                server.Stop();
                server = null;
            }
        }

        public static void WaitFor(Func<bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(45), "timed out");
                Thread.Sleep(200);
            }
        }
    }
}
