/*
 * Runs the runtime as a console host. It reads the configuration file named by the single
 * argument, creates any missing databases and starts the listeners. It then reads standard input
 * line by line, refreshing on "refresh" and ignoring other lines.
 */
using System;
using VALRELIO.Runtime.Config;
using VALRELIO.Runtime.Core;
using VALRELIO.Runtime.Core.Databases;

namespace VALRELIO.Runtime.Host
{
    /// <summary>
    /// 启动程序：mono host.exe &lt;配置文件&gt;。创建缺少的数据库，启动配置文件列出的监听器，读标准输入：
    /// refresh 刷新，stop 或输入结束时停止。
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: mono host.exe <config file>");
                return 2;
            }
            VALRELIOConfiguration config = new VALRELIOConfiguration(args[0]);
            VALRELIODbProviderFactory.CreateMissingDatabases(config);
            RuntimeListenerManager runtime = new RuntimeListenerManager(config);
            runtime.Start();
            Console.WriteLine("started: " + string.Join(", ", config.Listeners));

            string line;
            // Trimming lets " stop " match. A null from ReadLine at end of input also ends the
            // loop, so Stop still runs after Start.
            while ((line = Console.ReadLine()) != null && line.Trim() != "stop")
            {
                if (line.Trim() == "refresh")
                {
                    runtime.Refresh();
                    Console.WriteLine("refreshed");
                }
            }
            runtime.Stop();
            Console.WriteLine("stopped");
            return 0;
        }
    }
}
