namespace MELBETRA.NVR.TUNNEL
{
    using System.Data.Odbc;

    /// <summary>
    /// Keeps the port forwards of one SSH server open.
    /// </summary>
    internal interface IForwarder
    {
        /// <summary>
        /// True only when the server has rows and all its plinks are running.
        /// </summary>
        bool Start(OdbcConnection conn, string serverIP, int serverPort);

        bool Refresh(OdbcConnection conn, string serverIP, int serverPort);

        bool Stop(string serverIP, int serverPort);
    }
}
