namespace MELBETRA.NVR.TUNNEL
{
    using System;
    using System.Data.Odbc;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading;
    using Microsoft.VisualStudio.TestTools.UnitTesting;

    /// <summary>
    /// Runs the forwards through a real sshd of the tests' own on a free loopback port, with keys made
    /// for the run and PUTTYDIR pointing plink at PuTTY settings of the tests' own.
    /// </summary>
    [TestClass]
    public class ForwarderTest
    {
        private const string ServerIP = "127.0.0.1";

        private static string dir;

        private static int sshPort;

        private static Process sshd;

        private static OdbcConnection conn;

        private static TcpListener nvr;

        private Forwarder_Accessor forwarder;

        [ClassInitialize]
        public static void StartSshd(TestContext context)
        {
            dir = Path.Combine(Path.GetTempPath(), "tunnel-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "sessions"));
            // Run as root, sshd will not start without its privilege separation directory.
            if (Environment.UserName == "root")
            {
                Directory.CreateDirectory("/run/sshd");
            }
            Run("ssh-keygen", "-q -t ed25519 -N \"\" -f " + dir + "/hostkey");
            // An empty passphrase file gives an unencrypted key, so plink -batch logs in without a
            // prompt.
            File.WriteAllText(dir + "/empty", "");
            Run("puttygen", "-t ed25519 -o " + dir + "/user.ppk --new-passphrase " + dir + "/empty");
            // authorized_keys needs the public key in OpenSSH form.
            Run("puttygen", dir + "/user.ppk -O public-openssh -o " + dir + "/authorized_keys");
            sshPort = FreePort();
            // StrictModes no skips sshd's permission checks on the files in the temp directory.
            File.WriteAllText(dir + "/sshd_config", string.Join("\n",
                "Port " + sshPort, "ListenAddress " + ServerIP, "HostKey " + dir + "/hostkey",
                "AuthorizedKeysFile " + dir + "/authorized_keys", "PidFile " + dir + "/sshd.pid",
                "StrictModes no", "UsePAM no", ""));
            sshd = Process.Start(new ProcessStartInfo("/usr/sbin/sshd", "-D -f " + dir + "/sshd_config") { UseShellExecute = false });
            // Polls up to 100 times at 100 ms, about 10 s, and fails at once if sshd exits.
            for (int i = 0; !Connects(sshPort); i++)
            {
                Assert.IsTrue(i < 100 && !sshd.HasExited, "sshd did not start");
                Thread.Sleep(100);
            }

            Environment.SetEnvironmentVariable("PUTTYDIR", dir);
            // Default Settings, with %20 for the space, gives every plink the user and key, so
            // Forwarder passes no -l or -i.
            File.WriteAllText(dir + "/sessions/Default%20Settings", "UserName=" + Environment.UserName + "\nPublicKeyFile=" + dir + "/user.ppk\n");
            // Answering y once caches the host key, so later -batch runs accept the host.
            Run("plink", "-P " + sshPort + " " + ServerIP + " exit", "y\n");

            conn = new OdbcConnection("Driver=SQLite3;Database=" + dir + "/tunnel.db");
            conn.Open();
            Execute(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "schema.sql")));
            // Port 0 takes a free port; this listener is the NVR that every row forwards to.
            nvr = new TcpListener(IPAddress.Loopback, 0);
            nvr.Start();
        }

        [ClassCleanup]
        public static void StopSshd()
        {
            nvr.Stop();
            conn.Close();
            sshd.Kill();
            sshd.WaitForExit();
            Directory.Delete(dir, true);
        }

        [TestInitialize]
        public void CreateForwarder()
        {
            // The accessor's dictionaries are static and shared by all tests, so StopForwards must
            // clear this server's entries after each one.
            forwarder = new Forwarder_Accessor(new PrivateObject(Forwarder_Accessor.ShadowedType.ReferencedType));
        }

        [TestCleanup]
        public void StopForwards()
        {
            forwarder.Stop(ServerIP, sshPort);
            Execute("DELETE FROM Tunnel");
        }

        [TestMethod]
        public void StartOpensOnePlinkForEachGroupOfRows()
        {
            // INSTANCE_CPACITY + 1 rows, 11, give one full group and a group of one, so two
            // plinks.
            int[] localPorts = AddRows(Forwarder_Accessor.INSTANCE_CPACITY + 1);

            Assert.IsTrue(forwarder.Start(conn, ServerIP, sshPort));
            Process[] plinks = Forwarder_Accessor.lstPlinkInstance.Values.ToArray();
            Assert.AreEqual(2, plinks.Length);
            Assert.IsFalse(plinks.Any(p => p.HasExited));
            // The last port is the only row of the second plink.
            Assert.IsTrue(Forwards(localPorts.Last()));

            Assert.IsFalse(forwarder.Start(conn, ServerIP, sshPort + 1), "a server with no rows");
        }

        [TestMethod]
        public void StopEndsOnlyThatServersPlinks()
        {
            int[] localPorts = AddRows(Forwarder_Accessor.INSTANCE_CPACITY + 1);
            Assert.IsTrue(forwarder.Start(conn, ServerIP, sshPort));
            Process[] plinks = Forwarder_Accessor.lstPlinkInstance.Values.ToArray();
            // An already exited plink checks that Stop still waits for it and removes it.
            plinks[0].Kill();
            plinks[0].WaitForExit();
            // the first plink of a server whose port begins with the digits of this one
            string otherServer = ServerIP + ":" + sshPort + "1#0";
            // sleep stands in for another server's plink, which Stop must leave running.
            Process otherPlink = Process.Start(new ProcessStartInfo("sleep", "60") { UseShellExecute = false });
            Forwarder_Accessor.lstPlinkInstance[otherServer] = otherPlink;

            Assert.IsTrue(forwarder.Stop(ServerIP, sshPort));
            Assert.IsTrue(plinks.All(p => p.HasExited));
            Assert.IsFalse(localPorts.Any(Connects));
            CollectionAssert.AreEqual(new[] { otherServer }, Forwarder_Accessor.lstPlinkInstance.Keys.ToArray());
            Assert.AreEqual(0, Forwarder_Accessor.lstMRE.Count);
            Assert.IsFalse(otherPlink.HasExited);
            Forwarder_Accessor.lstPlinkInstance.Remove(otherServer);
            otherPlink.Kill();

            // Nothing is left for this server, so false.
            Assert.IsFalse(forwarder.Stop(ServerIP, sshPort));
        }

        [TestMethod]
        public void RefreshTakesRowsAddedAndRemoved()
        {
            int first = AddRows(1)[0];
            Assert.IsTrue(forwarder.Start(conn, ServerIP, sshPort));
            int added = AddRows(1)[0];

            Assert.IsTrue(forwarder.Refresh(conn, ServerIP, sshPort));
            Assert.IsTrue(Forwards(added));

            Execute("DELETE FROM Tunnel WHERE LocalPort = " + first);
            Assert.IsTrue(forwarder.Refresh(conn, ServerIP, sshPort));
            Assert.IsFalse(Connects(first));
            Assert.IsTrue(Forwards(added));
        }

        private static int[] AddRows(int count)
        {
            // FreePort releases each port, so plink can bind it.
            int[] localPorts = Enumerable.Range(0, count).Select(i => FreePort()).ToArray();
            foreach (int localPort in localPorts)
            {
                Execute(string.Format("INSERT INTO Tunnel VALUES ('{0}', {1}, {2}, '127.0.0.1', {3})", ServerIP, sshPort, localPort, ((IPEndPoint)nvr.LocalEndpoint).Port));
            }
            return localPorts;
        }

        /// <summary>
        /// Whether a connection to localPort reaches the NVR's listener, once plink has logged in.
        /// </summary>
        private static bool Forwards(int localPort)
        {
            // Up to 10 s for plink to open the local port; the probe connection it forwards is
            // what the NVR accepts below.
            for (int i = 0; i < 100 && !Connects(localPort); i++)
            {
                Thread.Sleep(100);
            }
            return nvr.AcceptTcpClientAsync().Wait(10000);
        }

        private static bool Connects(int port)
        {
            try
            {
                new TcpClient(ServerIP, port).Close();
                return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        private static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static void Execute(string sql)
        {
            using (OdbcCommand cmd = new OdbcCommand(sql, conn))
            {
                cmd.ExecuteNonQuery();
            }
        }

        private static void Run(string file, string args, string input = "")
        {
            // Writing the input and closing stdin lets a prompt read its answer and then end of
            // input instead of blocking.
            Process process = Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardInput = true });
            process.StandardInput.Write(input);
            process.StandardInput.Close();
            Assert.IsTrue(process.WaitForExit(30000), file + " did not end");
            Assert.AreEqual(0, process.ExitCode, file + " " + args);
        }
    }
}
