// Stand-in for Microsoft SQL Server, which cannot be had here. It listens on a loopback port,
// speaks enough of SQL Server's TDS 7.4 protocol for System.Data.SqlClient (login, SQL batches,
// RPC requests and transaction manager requests) and runs the work on a PostgreSQL database.
// The port and the PostgreSQL connection string come from settings.json beside the program, or
// from the settings file named as the first argument.
using System.Net;
using System.Net.Sockets;
using System.Text.Json;

namespace SqlServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string settingsPath = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "settings.json");
            JsonElement settings = JsonDocument.Parse(File.ReadAllText(settingsPath)).RootElement;
            int port = settings.TryGetProperty("Port", out JsonElement portSetting) ? portSetting.GetInt32() : 1433;
            string postgreSql = settings.GetProperty("PostgreSql").GetString();

            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + port);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                TdsSession session = new TdsSession(client, postgreSql);
                new Thread(session.Run) { IsBackground = true }.Start();
            }
        }
    }
}
