// Stands in for the printer device: the parts of a restart and the port table that need the open sockets.
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace PrinterStandIn
{
    public partial class StandInPrinter
    {
        /// <summary>
        /// Keeps the settings at power-on as the defaults, and gives the state the port table and
        /// a restart that drops the connections.
        /// </summary>
        private void AttachDevice()
        {
            lock (State.SyncRoot)
            {
                foreach (KeyValuePair<string, string> setting in State.Settings)
                {
                    State.Defaults[setting.Key] = setting.Value;
                }
            }
            State.PortTable = PortTable;
            State.Restarting += DropConnections;
        }

        private string PortTable()
        {
            StringBuilder table = new StringBuilder();
            foreach (int port in new[] { RawPort, StatusPort })
            {
                table.Append("tcp " + port + " *:* LISTEN\r\n");
            }
            foreach (TcpClient client in clients.Keys)
            {
                try
                {
                    IPEndPoint local = (IPEndPoint)client.Client.LocalEndPoint;
                    IPEndPoint remote = (IPEndPoint)client.Client.RemoteEndPoint;
                    table.Append("tcp " + local.Port + " " + remote.Address + ":" + remote.Port + " ESTABLISHED\r\n");
                }
                catch (ObjectDisposedException)
                {
                }
            }
            return table.ToString();
        }

        private void DropConnections()
        {
            foreach (TcpClient client in clients.Keys)
            {
                client.Close();
            }
        }
    }
}
