// Stands in for Microsoft SQL Server on machines without one: dotnet run -- <port> <schema script> [<database file>]
using System;
using System.Threading;

namespace SqlServerStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: SqlServerStandIn <port> <schema script> [<database file>]");
                return 2;
            }
            using (var server = new StandInServer(int.Parse(args[0]), args[1], args.Length > 2 ? args[2] : "MyDashboard.db"))
            {
                server.Start();
                Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + args[0]);
                Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }
    }
}
