/*
 * Holds one proID and moduleID pair that a connection has subscribed to.
 */
namespace SocketServer
{
    class ProModule
    {
        public string proID { get; set; }
        public string moduleID { get; set; }
    }
}
