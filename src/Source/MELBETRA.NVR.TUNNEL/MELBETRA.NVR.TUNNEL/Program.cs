namespace MELBETRA.NVR.TUNNEL
{
    using System;
    using System.Data.Odbc;

    internal static class Program
    {
        private static int Main(string[] args)
        {
            // A wrong argument count ends with exit code 2 before any connection is opened.
            if (args.Length != 3)
            {
                Console.Error.WriteLine("usage: MELBETRA.NVR.TUNNEL.exe \"<ODBC connection string>\" <server IP> <server port>");
                return 2;
            }
            string serverIP = args[1];
            // int.Parse throws on a port that is not a whole number.
            int serverPort = int.Parse(args[2]);
            using (OdbcConnection conn = new OdbcConnection(args[0]))
            {
                conn.Open();
                IForwarder forwarder = new Forwarder();
                Console.WriteLine("Start: " + forwarder.Start(conn, serverIP, serverPort));
                string line;
                // Any line but q refreshes the forwards; q or end of input stops them.
                while ((line = Console.ReadLine()) != null && line.Trim() != "q")
                {
                    Console.WriteLine("Refresh: " + forwarder.Refresh(conn, serverIP, serverPort));
                }
                Console.WriteLine("Stop: " + forwarder.Stop(serverIP, serverPort));
            }
            return 0;
        }
    }
}
