/*
 * One instance serves every test class marked with the "StandIns" collection, and it lives until
 * the last of them has run. Dispose then stops both servers and removes the temporary folder. The
 * assembly attribute below turns off parallel runs across the whole test assembly, so the
 * environment variables and current directory that tests change are not touched by two tests at
 * once.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using GatewaysStandIn;
using SqlServerStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RalleNo.Tests
{
    // Starts the SQL Server and gateway stand-ins in-process, loads the schema (RalleNo/db) and the test data
    // (tests/RalleNo.Tests/data), points RALLENO_GATEWAY at the gateways and works in a fresh folder, as a POS would.
    public sealed class StandInsFixture : IDisposable
    {
        public const int SqlPort = 14339;
        public const int HttpPort = 18089;
        /// <summary>
        /// Host and port are joined by a comma, the form SqlClient uses to name a port.
        /// </summary>
        public const string Server = "127.0.0.1,14339";
        public const string Gateway = "http://127.0.0.1:18089";

        public readonly GatewayServer Gateways;
        public readonly string Root;
        public readonly string Work;
        private readonly TdsServer tds;

        public StandInsFixture()
        {
            Root = AppDomain.CurrentDomain.BaseDirectory;
            // This walks up from the test binaries until it reaches the folder holding
            // RalleNo.slnx.
            while (!File.Exists(Path.Combine(Root, "RalleNo.slnx")))
            {
                // TrimEnd drops a trailing slash first; otherwise GetDirectoryName would return
                // the same folder.
                Root = Path.GetDirectoryName(Root.TrimEnd('/'));
            }
            // Work sits one folder down: the code's Windows paths ("folder\\name") land beside it, in that folder.
            Work = Path.Combine(Path.GetTempPath(), "ralleno-tests-" + Guid.NewGuid().ToString("N"), "work");
            Directory.CreateDirectory(Work);
            Directory.SetCurrentDirectory(Work);
            tds = new TdsServer(SqlPort, Path.Combine(Work, "sql"));
            tds.Start();
            Gateways = new GatewayServer(HttpPort);
            Gateways.Start();
            Gateways.Seed(Data("gateways.json"));
            // This is set before any test runs, so the service calls reach this gateway.
            Environment.SetEnvironmentVariable("RALLENO_GATEWAY", Gateway);
            // Each call gives the database name, then the script name used under RalleNo/db and in
            // the data folder.
            LoadSchema("sysdb", "sysdb");
            LoadSchema("posysdb", "posysdb");
            LoadSchema("dbc01y24", "company");
            LoadSchema("posdb", "pos");
        }

        // The schema script of the database, then each test data file named after the script (company.sql, company-*.sql).
        private void LoadSchema(string db, string script)
        {
            Load(db, Path.Combine(Root, "RalleNo/db", script + ".sql"));
            string folder = Path.Combine(Root, "tests/RalleNo.Tests/data");
            // Directory.GetFiles gives no set order, so the extra data files are sorted ordinally
            // to load the same way on each run.
            string[] data = Directory.GetFiles(folder, script + "-*.sql");
            Array.Sort(data, StringComparer.Ordinal);
            Load(db, Path.Combine(folder, script + ".sql"));
            Load(db, data);
        }

        public string Data(string name)
        {
            return Path.Combine(Root, "tests/RalleNo.Tests/data", name);
        }

        public string Connection(string db)
        {
            return "Data Source=" + Server + ";Initial Catalog=" + db + ";User ID=sa;Password=x";
        }

        public void Load(string db, params string[] scripts)
        {
            using (var con = new SqlConnection(Connection(db)))
            {
                con.Open();
                foreach (string script in scripts)
                {
                    // A missing file is skipped, so a script without a data file loads only its
                    // schema.
                    if (File.Exists(script))
                    {
                        // Each file runs as a single command.
                        new SqlCommand(File.ReadAllText(script), con).ExecuteNonQuery();
                    }
                }
            }
        }

        public void Dispose()
        {
            Gateways.Dispose();
            tds.Dispose();
            // The process leaves Work before it is deleted, then Work's parent, the random folder,
            // is deleted with everything in it.
            Directory.SetCurrentDirectory(Root);
            Directory.Delete(Path.GetDirectoryName(Work), true);
        }
    }

    /// <summary>
    /// This ties the collection name to the fixture, so the marked classes share one instance.
    /// </summary>
    [CollectionDefinition("StandIns")]
    public class StandInsCollection : ICollectionFixture<StandInsFixture>
    {
    }
}
