/*
 * Links the server's two static message callbacks to each other's send methods so that messages
 * are relayed in both directions, starts the server, prints its return code and keeps the process
 * running until Enter is pressed.
 */
using System;
using SocketServer;

namespace SocketServerExample
{
    class Program
    {
        static void Main(string[] args)
        {
            // 网页的消息转给同一 proID/moduleID 的客户端程序，客户端程序的消息转给网页
            LocalWebSocketServer.GetWebMsg = LocalWebSocketServer.SendMessageToClient;
            LocalWebSocketServer.GetClientMsg = LocalWebSocketServer.SendMessageToWeb;
            Console.WriteLine("StartServer: " + LocalWebSocketServer.StartServer());
            Console.WriteLine("Press Enter to stop.");
            Console.ReadLine();
        }
    }
}
