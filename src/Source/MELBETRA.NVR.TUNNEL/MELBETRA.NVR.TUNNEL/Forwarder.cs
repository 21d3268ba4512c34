namespace MELBETRA.NVR.TUNNEL
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.Data.Odbc;
    using System.Diagnostics;
    using System.Linq;
    using System.Text;
    using System.Threading;

    /// <summary>
    /// Opens the forwards of the Tunnel table as plink processes, at most INSTANCE_CPACITY forwards to one process.
    /// </summary>
    internal class Forwarder : IForwarder
    {
        private static readonly int INSTANCE_CPACITY = 10;

        private static Dictionary<string, Process> lstPlinkInstance = new Dictionary<string, Process>();

        private static Dictionary<string, ManualResetEvent> lstMRE = new Dictionary<string, ManualResetEvent>();

        private static object syncObject = new object();

        private static object syncMethod = new object();

        public bool Start(OdbcConnection conn, string serverIP, int serverPort)
        {
            // Monitor locks are reentrant, so Refresh can hold this lock while it calls Stop and
            // Start, and no Start or Stop can interleave with another.
            lock (syncMethod)
            {
                DataTable dt = new DataTable();
                using (OdbcCommand cmd = new OdbcCommand("SELECT LocalPort, NvrIP, NvrPort FROM Tunnel WHERE ServerIP = ? AND ServerPort = ?", conn))
                using (OdbcDataAdapter adapter = new OdbcDataAdapter(cmd))
                {
                    cmd.Parameters.AddWithValue("ServerIP", serverIP);
                    cmd.Parameters.AddWithValue("ServerPort", serverPort);
                    adapter.Fill(dt);
                }
                // A server with no rows opens no plink and gives false.
                if (dt.Rows.Count == 0)
                {
                    return false;
                }

                List<string> keys = new List<string>();
                // Each group of INSTANCE_CPACITY rows gets its own plink: 25 rows give groups of
                // 10, 10 and 5 under keys ending #0, #1 and #2.
                for (int i = 0; i < dt.Rows.Count; i += INSTANCE_CPACITY)
                {
                    // Clone copies only the columns; ImportRow then copies this group's rows.
                    DataTable group = dt.Clone();
                    for (int j = i; j < Math.Min(i + INSTANCE_CPACITY, dt.Rows.Count); j++)
                    {
                        group.ImportRow(dt.Rows[j]);
                    }
                    string mreKey = KeyPrefix(serverIP, serverPort) + (i / INSTANCE_CPACITY);
                    lock (syncObject)
                    {
                        lstMRE[mreKey] = new ManualResetEvent(false);
                    }
                    keys.Add(mreKey);
                    // group and mreKey are declared inside the loop, so each thread captures its
                    // own; declared outside, earlier threads could see later values.
                    new Thread(() => PLink(group, serverIP, serverPort, mreKey)) { IsBackground = true }.Start();
                }

                bool running = true;
                foreach (string key in keys)
                {
                    // PLink sets this event in a finally block, so the wait ends even when plink
                    // fails to start.
                    lstMRE[key].WaitOne();
                    lock (syncObject)
                    {
                        // False when any group's plink did not start or had already exited at this
                        // check.
                        running &= lstPlinkInstance.ContainsKey(key) && !lstPlinkInstance[key].HasExited;
                    }
                }
                return running;
            }
        }

        public bool Refresh(OdbcConnection conn, string serverIP, int serverPort)
        {
            lock (syncMethod)
            {
                // Restarting every plink is what picks up rows added or removed; the forwards are
                // down between the two calls.
                Stop(serverIP, serverPort);
                return Start(conn, serverIP, serverPort);
            }
        }

        public bool Stop(string serverIP, int serverPort)
        {
            lock (syncMethod)
            {
                string prefix = KeyPrefix(serverIP, serverPort);
                List<string> keys;
                lock (syncObject)
                {
                    keys = lstPlinkInstance.Keys.Where(k => k.StartsWith(prefix)).ToList();
                    foreach (string key in lstMRE.Keys.Where(k => k.StartsWith(prefix)).ToList())
                    {
                        lstMRE.Remove(key);
                    }
                }
                foreach (string key in keys)
                {
                    Process plink = lstPlinkInstance[key];
                    if (!plink.HasExited)
                    {
                        plink.Kill();
                    }
                    // Waiting for exit frees the local ports before a Refresh binds them again.
                    plink.WaitForExit();
                    lock (syncObject)
                    {
                        lstPlinkInstance.Remove(key);
                    }
                }
                // False when this server had no plink, as after a second Stop.
                return keys.Count > 0;
            }
        }

        private static string KeyPrefix(string serverIP, int serverPort)
        {
            // The trailing # keeps the prefix for port 22 from matching keys of port 221.
            return serverIP + ":" + serverPort + "#";
        }

        private void PLink(DataTable dt, string serverIP, int serverPort, string mreKey)
        {
            // -batch makes plink fail instead of prompting, and -N opens no shell, so the process
            // only carries the -L forwards.
            StringBuilder args = new StringBuilder("-ssh -batch -N -P " + serverPort);
            foreach (DataRow row in dt.Rows)
            {
                args.AppendFormat(" -L {0}:{1}:{2}", row["LocalPort"], row["NvrIP"], row["NvrPort"]);
            }
            args.Append(" " + serverIP);
            try
            {
                Process plink = Process.Start(new ProcessStartInfo("plink", args.ToString()) { UseShellExecute = false });
                lock (syncObject)
                {
                    // Stored before the event is set in finally, so Start finds it once its wait
                    // ends.
                    lstPlinkInstance[mreKey] = plink;
                }
            }
            catch (Win32Exception e)
            {
                // No process is stored for this key, so Start gives false.
                Console.Error.WriteLine("plink: " + e.Message);
            }
            finally
            {
                lock (syncObject)
                {
                    lstMRE[mreKey].Set();
                }
            }
        }
    }
}
