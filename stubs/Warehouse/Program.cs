// Stands in for the data warehouse server: a small working replacement that checks the digest and keeps what it receives.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Warehouse
{
    public static class Program
    {
        private const string Usage = "usage: Warehouse --port 8090 --site SITE=CODE [--site ...] [--revision 1189] [--store received.txt]";

        /// <summary>
        /// Serves until Enter or Ctrl+C; with no console input (end of input) it serves until killed.
        /// </summary>
        public static int Main(string[] args)
        {
            int port = 8090;
            string revision = null;
            string store = null;
            Dictionary<string, string> sites = new Dictionary<string, string>(StringComparer.Ordinal);

            for (int i = 0; i < args.Length; i++)
            {
                string value = i + 1 < args.Length ? args[i + 1] : null;
                int eq = value == null ? -1 : value.IndexOf('=');

                if (args[i] == "--port" && int.TryParse(value, out port) && port > 0 && port < 65536)
                {
                    i++;
                }
                else if (args[i] == "--site" && eq > 0)
                {
                    sites[value.Substring(0, eq)] = value.Substring(eq + 1);
                    i++;
                }
                else if (args[i] == "--revision" && value != null)
                {
                    revision = value;
                    i++;
                }
                else if (args[i] == "--store" && value != null)
                {
                    store = value;
                    i++;
                }
                else
                {
                    Console.Error.WriteLine(Usage);
                    return 2;
                }
            }

            using (WarehouseServer server = new WarehouseServer(port, sites, revision, store))
            {
                server.Start();
                Console.WriteLine("Warehouse stand-in on {0}/ with {1} site(s), revision {2}{3}; Enter or Ctrl+C stops it.",
                    server.Url, sites.Count, revision ?? "(none)", store == null ? "" : ", storing to " + store);

                ManualResetEvent done = new ManualResetEvent(false);
                Console.CancelKeyPress += (sender, e) => { e.Cancel = true; done.Set(); };
                new Thread(() => { if (Console.ReadLine() != null) done.Set(); }) { IsBackground = true }.Start();
                done.WaitOne();
            }
            return 0;
        }
    }
}
