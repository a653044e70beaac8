using System;
using System.Configuration;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using SqlServerStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Dashboard.Tests
{
    public abstract class StandInTest : IDisposable
    {
        private readonly StandInServer server;
        private readonly CultureInfo culture = CultureInfo.CurrentCulture;
        protected readonly string Folder = Directory.CreateTempSubdirectory("dashboard-tests").FullName;

        protected StandInTest()
        {
            var builder = new SqlConnectionStringBuilder(ConfigurationManager.ConnectionStrings["dbconstring"].ConnectionString);
            // DataSource must be "host,port", or the index [1] throws.
            server = new StandInServer(int.Parse(builder.DataSource.Split(',')[1]),
                Path.Combine(AppContext.BaseDirectory, "MyDashboard.sql"), Path.Combine(Folder, "MyDashboard.db"));
            server.Start();
            // A fixed culture keeps date and number formatting the same on every machine.
            CultureInfo.CurrentCulture = new CultureInfo("en-GB");
        }

        public void Dispose()
        {
            CultureInfo.CurrentCulture = culture;
            // Pools are cleared first so that no pooled connection stays open to the server being
            // stopped.
            SqlConnection.ClearAllPools();
            server.Dispose();
            Directory.Delete(Folder, true);
        }
    }
}
