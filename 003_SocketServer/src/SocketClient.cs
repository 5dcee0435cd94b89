/*
 * Per-connection state kept in the server's map: the socket, its endpoint key and subscriptions.
 * It also records whether a handshake made it a WebSocket peer and how many sweeps saw it
 * unregistered.
 */
using System.Collections.Generic;
using System.Net.Sockets;

namespace SocketServer
{
    class SocketClient
    {
        private List<ProModule> _proModule = new List<ProModule> { };
        private bool _isWeb = false;
        private int _count = 0;
        public string IpPort { get; set; }
        public string ClientID { get; set; }
        public List<ProModule>  proModule { get=>_proModule; }
        public Socket Socket { get; set; }

        public int Count { get => _count; set => _count = value; }
        public bool IsWeb { get => _isWeb; set => _isWeb = value; }
    }
}
