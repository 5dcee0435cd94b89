/*
 * Declares the message callback, which receives proID, moduleID and the text.
 */
namespace SocketServer
{
    public delegate void GetMessage(string ProID, string ModuleID, string msg);//返回接受到消息的回调函数
    public delegate void ClientStarted(string ModuleID);

}
