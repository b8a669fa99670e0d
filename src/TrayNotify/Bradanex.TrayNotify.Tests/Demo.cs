/*
 * Shared test fixture. It builds the demo plugin for alice against the stub server, reads the
 * portal's use counts, and polls for the results of background work. Parallel runs are turned off
 * for the whole assembly, because all tests share one server, its counters and the browser cookie
 * store.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Bradanex.TrayNotify.Example;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Bradanex.TrayNotify.Tests
{
    /// <summary>
    /// 示例插件，连 stubs/start 启动的 sso_server.py（alice/secret）
    /// </summary>
    static class Demo
    {
        public const string Home = "http://127.0.0.1:18080/";

        /// <summary>
        /// 图标放在构造函数拼出的路径
        /// </summary>
        public static readonly string Icons = AppDomain.CurrentDomain.BaseDirectory + "template\\sso\\";

        /// <summary>
        /// Runs before any test builds a tile, so that both tile icons exist under Icons.
        /// </summary>
        static Demo()
        {
            foreach (string name in new[] { "demo.png", "demo_move.png" })
            {
                if (!File.Exists(Icons + name))
                {
                    File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "template", "sso", name), Icons + name);
                }
            }
        }

        public static DemoSSO New(string password = "secret")
        {
            return Program.NewDemo("alice", password);
        }

        /// <summary>
        /// 门户记下的 alice 使用 demo 的次数
        /// </summary>
        public static int Count()
        {
            // Takes the first line of /counts that starts with "alice demo ": "alice demo 3" gives
            // 3, and no such line gives 0.
            string line = new WebClient().DownloadString(Home + "counts").Split('\n').FirstOrDefault(l => l.StartsWith("alice demo "));
            return line == null ? 0 : int.Parse(line.Substring("alice demo ".Length));
        }

        /// <summary>
        /// 等待后台线程的结果
        /// </summary>
        public static void WaitFor(Func<bool> done)
        {
            // Checks up to 50 times with 100 ms pauses, about five seconds in all, then asserts
            // once more so that a timeout fails the test.
            for (int i = 0; i < 50 && !done(); i++)
            {
                Thread.Sleep(100);
            }
            Assert.True(done());
        }
    }
}
