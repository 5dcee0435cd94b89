/*
 * Static entry point that forwards callback settings, start-up and sends to one WebSocketServer
 * shared by the whole process. Callbacks are read each time a message arrives, so setting them
 * after StartServer still affects later messages.
 */
namespace SocketServer
{
    public class LocalWebSocketServer
    {
        /// <summary>
        /// The private constructor and GetInstance give one instance, but the state that matters
        /// lives in the static _webSocketServer.
        /// </summary>
        private static readonly LocalWebSocketServer instance = new LocalWebSocketServer();
        private LocalWebSocketServer()
        {

        }
        public static LocalWebSocketServer GetInstance()
        {
            return instance;
        }

        private static WebSocketServer _webSocketServer = new WebSocketServer();
        public static GetMessage GetWebMsg { get => _webSocketServer.GetWebMsg; set => _webSocketServer.GetWebMsg = value; }
        public static GetMessage GetClientMsg { get => _webSocketServer.GetClientMsg; set => _webSocketServer.GetClientMsg = value; }

        public static int StartServer() => _webSocketServer.StartServer();
        public static void SendMessageToWeb(string proID, string moduleID, string msg) => _webSocketServer.SendMessageToWeb(proID, moduleID, msg);
        public static void SendMessageToClient(string proID, string moduleID, string msg) => _webSocketServer.SendMessageToClient(proID, moduleID, msg);


    }
}
