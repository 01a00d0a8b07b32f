// Starts the stand-ins for tries: the SQL Server stand-in (TDS on 127.0.0.1) and the gateways stand-in (HTTP on 127.0.0.1).
// StandIns.exe [--sql PORT] [--http PORT] [--data DIR] [--seed gateways.json] [--load db=script.sql ...]
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Threading;

namespace StandIns
{
    static class Program
    {
        static int Main(string[] args)
        {
            int sql = 14330, http = 8080;
            string data = "./standins-data", seed = null;
            var loads = new List<string>();
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--sql": sql = int.Parse(args[i + 1]); break;
                    case "--http": http = int.Parse(args[i + 1]); break;
                    case "--data": data = args[i + 1]; break;
                    case "--seed": seed = args[i + 1]; break;
                    case "--load": loads.Add(args[i + 1]); break;
                    default:
                        Console.Error.WriteLine("usage: StandIns.exe [--sql PORT] [--http PORT] [--data DIR] [--seed gateways.json] [--load db=script.sql ...]");
                        return 2;
                }
            }
            Directory.CreateDirectory(data);
            var tds = new SqlServerStandIn.TdsServer(sql, data);
            tds.Start();
            var gw = new GatewaysStandIn.GatewayServer(http);
            gw.Start();
            if (seed != null)
                gw.Seed(seed);
            foreach (var l in loads)
            {
                var eq = l.IndexOf('=');
                using (var con = new SqlConnection($"Data Source=127.0.0.1,{sql};Initial Catalog={l.Substring(0, eq)};User ID=sa;Password=x"))
                {
                    con.Open();
                    new SqlCommand(File.ReadAllText(l.Substring(eq + 1)), con) { CommandTimeout = 600 }.ExecuteNonQuery();
                }
                Console.WriteLine("loaded " + l);
            }
            Console.WriteLine($"SQL Server stand-in: 127.0.0.1,{sql} (data in {Path.GetFullPath(data)})");
            Console.WriteLine($"gateways stand-in: http://127.0.0.1:{http}/ (set RALLENO_GATEWAY=http://127.0.0.1:{http})");
            new ManualResetEvent(false).WaitOne();
            return 0;
        }
    }
}
