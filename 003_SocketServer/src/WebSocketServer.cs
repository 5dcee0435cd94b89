/*
 * Runs a TCP listener on the loopback address that serves two kinds of peers on one port: browsers
 * speaking WebSocket, and plain socket clients whose text fields are separated by the character
 * with code 1. StartServer binds the port and starts an accept thread, which registers each
 * connection in _socketClients under its remote endpoint and starts a receive thread for it. It
 * also starts a sweep thread that pings registered plain clients every five seconds and drops
 * unregistered ones. Web messages reach GetWebMsg and plain client messages reach GetClientMsg,
 * while the two send methods fan out to connections subscribed to a matching proID and moduleID.
 * Every read or change of the map happens under a lock on it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Authentication.ExtendedProtection;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace SocketServer
{
    class WebSocketServer
    {
        private Dictionary<string, SocketClient> _socketClients = new Dictionary<string, SocketClient>();
        /// <summary>
        /// Raised on the connection's own receive thread, without the map lock held, when a web
        /// client sends a three-field message. A slow handler delays further reads from that
        /// connection.
        /// </summary>
        public GetMessage GetWebMsg { get; set; }
        /// <summary>
        /// Raised for each message a plain client sends after it registers, with the IDs of its
        /// first subscription.
        /// </summary>
        public GetMessage GetClientMsg { get; set; }
        /// <summary>
        /// Appends a timestamped block to LogTxt.lg in the startup folder. Locking on this instance
        /// keeps entries written by concurrent threads from interleaving, and a write failure
        /// propagates to the caller.
        /// </summary>
        private void LogTxt(string txt = "", Exception ex = null)
        {
            lock (this)
            {
                var fname = System.Windows.Forms.Application.StartupPath + "/LogTxt.lg";
                System.IO.File.AppendAllText(fname, "*****************"+ DateTime.Now.ToString("yyyyMMdd-HHmmss-fff")+ "*****************\r\n");
                if (!string.IsNullOrEmpty(txt))
                {
                    System.IO.File.AppendAllText(fname, txt + "\r\n");
                }
                if (ex != null)
                {
                    System.IO.File.AppendAllText(fname, ex.Message + "\r\n" + ex.StackTrace + "\r\n");
                }
                System.IO.File.AppendAllText(fname, "**********************************\r\n");
            }
        }
        /// <summary>
        /// Returns 0 when listening, -1 when every port from 15321 to 15325 failed to bind, and -2
        /// on any other exception, which is logged. A second call binds the next free port and
        /// starts another sweep thread over the same map.
        /// </summary>
        public int StartServer()
        {
            try
            {
                var ip = IPAddress.Parse("127.0.0.1");
                Socket tcpServer = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                int port = 15321;
                // Tries each port in turn on the same socket, swallowing a failed bind and moving
                // on. After the loop, port holds either the bound port or 15326 when none
                // succeeded.
                for (; port < 15326; port++)
                {
                    IPEndPoint point = new IPEndPoint(ip, port);
                    try
                    {
                        tcpServer.Bind(point);
                        break;
                    }
                    catch
                    {
                    }
                }
                if(port >= 15326)
                {
                    LogTxt("端口15321~15325全部被占用");
                    tcpServer.Close();
                    return -1;
                }
                LogTxt("服务绑定端口："+port.ToString());
                // A backlog of 10 limits how many connections can wait before AcceptInfo takes
                // them.
                tcpServer.Listen(10);
                // Both threads are background threads, so they end with the process, and
                // StartServer returns without waiting for either.
                var t = new Thread(CheckLgSystemClient) { IsBackground = true };
                t.Start();
                var t2 = new Thread(AcceptInfo) { IsBackground = true };
                t2.Start(tcpServer);
            }
            catch (Exception e)
            {
                LogTxt("", e);
                return -2;
            }
            return 0;
        }

        /// <summary>
        /// 循环接受客户端
        /// </summary>
        /// <param name="activeSocket"></param>
        private void AcceptInfo(object activeSocket)
        {
            try
            {
                // Blocks in Accept indefinitely. An exception in one pass is logged, and the loop
                // goes on to the next Accept.
                Socket activeServer = activeSocket as Socket;
                while (true)
                {
                    try
                    {
                        SocketClient client = new SocketClient();
                        client.Socket = activeServer.Accept();
                        client.IpPort = client.Socket.RemoteEndPoint.ToString();
                        // The entry must be in the map before the receive thread starts, because
                        // ReceiveMsg looks its client up by the same endpoint key. An existing
                        // entry with that key is removed first, since Dictionary.Add throws on a
                        // duplicate key.
                        lock (_socketClients)
                        {
                            if (_socketClients.ContainsKey(client.IpPort))
                                _socketClients.Remove(client.IpPort);
                            _socketClients.Add(client.IpPort, client);
                        }
                        var thread = new Thread(ReceiveMsg);
                        thread.SetApartmentState(ApartmentState.STA);
                        thread.IsBackground = true;
                        thread.Start(client.Socket);
                    }
                    catch (Exception e)
                    {
                        LogTxt("", e);
                        continue;
                    }

                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// 循环接收消息
        /// </summary>
        /// <param name="activeSocket"></param>
        private void ReceiveMsg(object activeSocket)
        {
            try
            {
                // Finds the SocketClient for this socket, then loops. Each pass reuses bytes left
                // over from the previous WebSocket frame or blocks on Receive. It then handles the
                // data as a close frame, a handshake, a plain client's registration, a web frame
                // or a plain client message. Each branch that ends the session closes the socket
                // and removes the map entry under the lock before leaving. An exception is logged
                // and ends the loop without closing the socket or removing the entry.
                Socket activeClient = activeSocket as Socket;

                SocketClient client;
                lock (_socketClients)
                {
                    client = _socketClients[activeClient.RemoteEndPoint.ToString()];
                }
                // flag 1 means the previous pass read only a frame header, so the next buffer
                // received is payload to unmask with Masking_keyBuff.
                int flag = 0;//0接受下一次 ；1全Masking_key
                byte[] Masking_keyBuff = new byte[4];
                byte[] rest = new byte[0];//上次接收中未处理的帧
                while (true)
                {
                    try
                    {
                        // A fresh 64 KiB buffer is used on each pass. Leftover bytes are copied to
                        // its start, and when there are any, no Receive is made and length is just
                        // their count. Clearing rest afterwards makes sure they are consumed only
                        // once.
                        byte[] recByte = new byte[65536];
                        Buffer.BlockCopy(rest, 0, recByte, 0, rest.Length);
                        int length = rest.Length > 0 ? rest.Length : client.Socket.Receive(recByte);
                        rest = new byte[0];
                        // Byte 136 is a WebSocket close frame with the final bit set. It is
                        // checked only for web clients, since plain client data may begin with any
                        // byte.
                        if (recByte[0] == 136 && client.IsWeb)//断开连接
                        {
                            lock (_socketClients)
                            {
                                client.Socket.Close();
                                _socketClients.Remove(client.IpPort);
                            }
                            break;
                        }
                        string receive = Encoding.UTF8.GetString(recByte, 0, length);
                        // A pass whose text contains this header name is taken as the HTTP upgrade
                        // request. It is answered with the computed accept reply, and from then on
                        // the connection is handled as web.
                        if (receive.Contains("Sec-WebSocket-Key"))
                        {
                            client.Socket.Send(PackageHandShakeData(recByte, length));
                            client.IsWeb = true;
                            continue;
                        }

                        if (!client.IsWeb && client.Count == 0 && client.proModule.Count == 0)
                        {
                            lock (_socketClients)
                            {
                                char[] splitChar = { (char)1};
                                var rets = receive.Split(splitChar, StringSplitOptions.RemoveEmptyEntries);
                                if (rets.Length == 2)
                                {
                                    ProModule proModule = new ProModule
                                    {
                                        proID = rets[0],
                                        moduleID = rets[1]
                                    };
                                    client.proModule.Add(proModule);
                                    byte[] sendData = System.Text.Encoding.UTF8.GetBytes("LgClientOK");
                                    client.Socket.Send(sendData);
                                }
                            }
                            if (client.proModule.Count == 0)//无订阅则关闭这个连接
                            {
                                byte[] sendData = System.Text.Encoding.UTF8.GetBytes("WebClose");
                                client.Socket.Send(sendData);
                                lock (_socketClients)
                                {
                                    client.Socket.Close();
                                    _socketClients.Remove(client.IpPort);
                                }   
                                break;
                            }
                            continue;
                        }
                        if (client.IsWeb)
                        {
                            // An empty string here means Receive returned no bytes, i.e. the
                            // browser closed the connection, so the entry is dropped.
                            if(string.IsNullOrEmpty(receive))
                            {
                                lock (_socketClients)
                                {
                                    client.Socket.Close();
                                    _socketClients.Remove(client.IpPort);
                                }
                                break;
                            }

                            // Decodes one frame and returns any bytes of a following frame in
                            // rest, which the next pass handles without a Receive. When flag comes
                            // back 1, only a header was read, so the key is kept and the loop
                            // waits for the payload.
                            var retValue = AnalyzeClientData(client.Socket, recByte, length, flag, Masking_keyBuff);
                            rest = retValue.rest;
                            if (retValue.flag == 1)
                            {
                                flag = 1;
                                Masking_keyBuff = retValue.Masking_key;
                                continue;
                            }
                            else
                            {
                                flag = 0;
                                receive = retValue.retValue;

                            }
                            char[] splitChar = { (char)1 };
                            var rets = receive.Split(splitChar, StringSplitOptions.RemoveEmptyEntries);

                            if (rets.Length >= 2)
                            {
                                var haveModule = false;
                                foreach (var d in client.proModule)
                                {
                                    if (d.proID == rets[0] && d.moduleID == rets[1])
                                    {
                                        haveModule = true;
                                        break;
                                    }
                                }
                                if (!haveModule)
                                {
                                    lock (_socketClients)
                                    {
                                        client.proModule.Add(new ProModule { proID = rets[0], moduleID = rets[1] });
                                    }
                                }
                            }
                            if (rets.Length == 3 && GetWebMsg != null)
                            {
                                GetWebMsg(rets[0], rets[1], rets[2]);
                            }

                        }
                        else
                        {
                            // A plain client ends its session by sending exactly "ClientClose" or
                            // by closing its socket, which makes Receive return 0.
                            if (receive == "ClientClose" || length == 0)
                            {
                                lock (_socketClients)
                                {
                                    client.Socket.Close();
                                    _socketClients.Remove(client.IpPort);
                                }
                                break;
                            }
                            // Other text is passed on as one message, using the IDs of the
                            // client's first subscription. Whatever one Receive returned counts as
                            // a single message, since the plain protocol has no framing.
                            if (GetClientMsg != null)
                            {
                                GetClientMsg(client.proModule[0].proID, client.proModule[0].moduleID, receive);
                            }

                        }

                    }
                    catch (Exception e)
                    {
                        LogTxt("", e);
                        break;
                    }

                }

            }
            catch
            {
            }
        }

        /// <summary>
        /// Sends msg as one text frame to each web connection subscribed to the exact proID and
        /// moduleID. The inner break sends at most once per connection. A null or empty ID does
        /// nothing, and a failed send is ignored, leaving that connection in the map. The sends run
        /// while the map lock is held, so a blocking send holds up every thread that needs the map.
        /// </summary>
        public void SendMessageToWeb(string proID, string moduleID, string msg)
        {
            try
            {
                if (string.IsNullOrEmpty(proID) || string.IsNullOrEmpty(moduleID))
                    return;
                lock (_socketClients)
                {
                    foreach (var d in _socketClients)
                    {
                        if (d.Value.IsWeb)
                        {
                            foreach (var p in d.Value.proModule)
                            {
                                if (p.proID == proID && p.moduleID == moduleID)
                                {
                                    var sendData = PackageServerData(msg);
                                    try
                                    {
                                        d.Value.Socket.Send(sendData);
                                    }
                                    catch
                                    {
                                    }
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Does the same fan-out for plain clients, sending the raw UTF-8 bytes of msg with no
        /// framing. A failed send is ignored, and that client's remaining subscriptions are still
        /// checked.
        /// </summary>
        public void SendMessageToClient(string proID, string moduleID, string msg)
        {
            try
            {
                if (string.IsNullOrEmpty(proID) || string.IsNullOrEmpty(moduleID))
                    return;
                lock (_socketClients)
                {
                    foreach (var d in _socketClients)
                    {
                        if (!d.Value.IsWeb)
                        {
                            foreach (var p in d.Value.proModule)
                            {
                                if (p.proID == proID && p.moduleID == moduleID)
                                {
                                    try
                                    {
                                        byte[] sendData = System.Text.Encoding.UTF8.GetBytes(msg);
                                        d.Value.Socket.Send(sendData);
                                        break;
                                    }
                                    catch
                                    {
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Every five seconds, walks the plain clients under the map lock; web clients are left
        /// alone. An unregistered client has Count raised from 0 to 1 on the first sweep that sees
        /// it and is closed on the next sweep if it is still unregistered, which gives it about 5
        /// to 10 seconds to register. A registered client is sent "LgClientOK" on each sweep and is
        /// removed when that send throws.
        /// </summary>
        private void CheckLgSystemClient()
        {
            try
            {
                while (true)
                {
                    lock (_socketClients)
                    {
                        // Keys are collected here and removed after the foreach, because changing
                        // a Dictionary while enumerating it throws.
                        ArrayList removeKeys = new ArrayList();
                        foreach (var d in _socketClients)
                        {
                            if (!d.Value.IsWeb)
                            {
                                if (d.Value.Count < 1)
                                {
                                    if (d.Value.proModule.Count <= 0)
                                    {
                                        d.Value.Count++;
                                    }
                                    else
                                    {
                                        try
                                        {
                                            d.Value.Socket.Send(System.Text.Encoding.UTF8.GetBytes("LgClientOK"));
                                        }
                                        catch
                                        {
                                            removeKeys.Add(d.Key);
                                        }
                                    }

                                }
                                else
                                {
                                    if (d.Value.proModule.Count <= 0)
                                    {
                                        removeKeys.Add(d.Key);
                                    }
                                    else
                                    {
                                        try
                                        {
                                            d.Value.Socket.Send(System.Text.Encoding.UTF8.GetBytes("LgClientOK"));
                                        }
                                        catch
                                        {
                                            removeKeys.Add(d.Key);
                                        }
                                    }

                                }
                            }
                        }
                        foreach (var d in removeKeys)
                        {
                            _socketClients[(string)d].Socket.Close();
                            _socketClients.Remove((string)d);
                        }
                    }
                    // The sleep happens outside the lock, so other threads can use the map between
                    // sweeps.
                    Thread.Sleep(5000);
                }
            }
            catch
            {
            }
        }


        /// <summary>
        /// Builds the reply to a WebSocket opening request. The Sec-WebSocket-Key value is pulled
        /// out with a regex, the protocol's fixed GUID is appended, and the SHA-1 hash of that
        /// string is Base64-encoded as Sec-WebSocket-Accept. The 101 response ends with a blank
        /// line.
        /// </summary>
        private byte[] PackageHandShakeData(byte[] handShakeBytes, int length)
        {
            string handShakeText = Encoding.UTF8.GetString(handShakeBytes, 0, length);
            string key = string.Empty;
            Regex r = new Regex(@"Sec\-WebSocket\-Key:(.*?)\r\n");
            Match m = r.Match(handShakeText);
            if (m.Value != "")
            {
                // Replacing with $1 keeps only the captured value, and Trim drops the space after
                // the colon.
                key = Regex.Replace(m.Value, @"Sec\-WebSocket\-Key:(.*?)\r\n", "$1").Trim();

            }

            byte[] secKeyBytes = SHA1.Create().ComputeHash(Encoding.ASCII.GetBytes(key + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11"));
            string secKey = Convert.ToBase64String(secKeyBytes);

            var responseBuilder = new StringBuilder();
            responseBuilder.Append("HTTP/1.1 101 Switching Protocols" + "\r\n");
            responseBuilder.Append("Upgrade: websocket" + "\r\n");
            responseBuilder.Append("Connection: Upgrade" + "\r\n");
            responseBuilder.Append("Sec-WebSocket-Accept: " + secKey + "\r\n\r\n");

            return Encoding.UTF8.GetBytes(responseBuilder.ToString());
        }

        /// <summary>
        /// Decodes one client frame from the first length bytes of recBytes. With flag 0 it parses
        /// the header, returning empty text unless both the final-fragment bit and the mask bit are
        /// set. It reads a 7-bit length (or a 16- or 64-bit big-endian length for codes 126 and
        /// 127) and then the 4-byte mask key. Missing payload bytes are read straight from the
        /// socket, and bytes past the frame go into rest. With flag 1, the whole buffer is payload.
        /// </summary>
        private RetValue AnalyzeClientData(Socket socket, byte[] recBytes, int length, int flag, byte[] Masking_key)
        {
            RetValue retValue = new RetValue { flag = 0, retValue = "", rest = new byte[0] };
            if (flag == 0)
            {
                ulong payload;
                var skip = 0;

                if (length < 2)
                {
                    return retValue;
                }

                if ((recBytes[skip] >> 7) == 0)
                {
                    return retValue;
                }
                skip++;

                // The top bit of the second byte is the mask bit carried by client frames, and its
                // low 7 bits are the length code.
                if ((recBytes[skip] >> 7) == 0)
                {
                    return retValue;
                }
                payload = (ulong)(recBytes[skip] & 0x7F);
                skip++;

                // For example, a second byte of 0xFE gives code 126, so the next two bytes 0x01
                // 0x2C give a payload of 300, and the mask starts at offset 4.
                if (payload == 126)
                {

                    payload = (ulong)(recBytes[skip] << 8 | recBytes[skip + 1]);

                    skip += 2;
                }
                else if (payload == 127)
                {
                    // Code 127 reads eight length bytes, so the mask starts at offset 10.
                    payload = (ulong)recBytes[skip] << 56 | (ulong)recBytes[skip + 1] << 48 | (ulong)recBytes[skip + 2] << 40 | (ulong)recBytes[skip + 3] << 32 |
                                     (ulong)recBytes[skip + 4] << 24 |
                                     (ulong)recBytes[skip + 5] << 16 | (ulong)recBytes[skip + 6] << 8 | recBytes[skip + 7];
                    skip += 8;
                }
                Buffer.BlockCopy(recBytes, skip, Masking_key, 0, 4);
                // A buffer of exactly 8 bytes with a length over 1000 can only be a code-126
                // header on its own: 2 bytes, a 16-bit length and a 4-byte mask. The key is
                // returned with flag 1 so the caller treats the next Receive as the payload.
                if (payload > 1000 && length == 8)
                {
                    retValue.flag = 1;
                    retValue.Masking_key = Masking_key;
                    return retValue;
                }
                byte[] decoded = new byte[payload];
                // Counts the payload bytes already in the buffer. For example, a 300-byte payload
                // with length 200 gives 200-4-4 = 192, and the loop then reads the other 108 bytes
                // from the socket into decoded.
                int received = Math.Min(length - skip - 4, (int)payload);
                Buffer.BlockCopy(recBytes, skip + 4, decoded, 0, received);
                while (received < (int)payload)
                {
                    int more = socket.Receive(decoded, received, (int)payload - received, SocketFlags.None);
                    if (more == 0)
                    {
                        // Receive returning 0 means the peer closed mid-frame, and the exception
                        // ends the caller's receive loop.
                        throw new SocketException((int)SocketError.ConnectionReset);
                    }
                    received += more;
                }
                // used is the size of this frame. For example, a 2-byte header, 4-byte mask and
                // 5-byte payload make used 11, so a 20-byte buffer leaves 9 bytes of the next
                // frame in rest.
                int used = skip + 4 + (int)payload;
                if (length > used)
                {
                    retValue.rest = new byte[length - used];
                    Buffer.BlockCopy(recBytes, used, retValue.rest, 0, length - used);
                }
                // Unmasks each byte by XOR with key[i % 4], then decodes the result as UTF-8.
                for (ulong i = 0; i < payload; i++)
                {
                    decoded[i] = (byte)(decoded[i] ^ Masking_key[i % 4]);
                }
                retValue.retValue = Encoding.UTF8.GetString(decoded);
                return retValue;
            }
            else
            {
                // In the payload-only pass every byte is payload and is unmasked from key index 0.
                // This pass produces no rest.
                ulong payload = (ulong)length;
                byte[] decoded = new byte[payload];
                for (ulong i = 0; i < payload; i++)
                {
                     decoded[i] = recBytes[i];
                }

                for (ulong i = 0; i < payload; i++)
                {
                    decoded[i] = (byte)(decoded[i] ^ Masking_key[i % 4]);
                }
                retValue.retValue = Encoding.UTF8.GetString(decoded);
                return retValue;
            }
        }

        /// <summary>
        /// Wraps msg as one unmasked text frame; the first byte, 129, sets the final bit and the
        /// text opcode. Lengths under 126 go in the second byte, so "hi" becomes 129, 2, 'h', 'i'.
        /// Lengths up to 65535 use code 126 plus two big-endian bytes, and larger ones use code 127
        /// plus eight big-endian bytes.
        /// </summary>
        private byte[] PackageServerData(string msg)
        {
            byte[] ret = null;
            byte[] bytesRaw = Encoding.UTF8.GetBytes(msg);
            if (bytesRaw.Length < 126)
            {
                ret = new byte[bytesRaw.Length + 2];
                ret[0] = 129;
                ret[1] = (byte)bytesRaw.Length;
                Buffer.BlockCopy(bytesRaw, 0, ret, 2, bytesRaw.Length);
            }
            else if (bytesRaw.Length <= 0xFFFF)
            {
                ret = new byte[bytesRaw.Length + 4];
                ret[0] = 129;
                ret[1] = 126;
                ret[2] = (byte)((bytesRaw.Length >> 8) & 255);
                ret[3] = (byte)((bytesRaw.Length) & 255);
                Buffer.BlockCopy(bytesRaw, 0, ret, 4, bytesRaw.Length);
            }
            else
            {
                ret = new byte[bytesRaw.Length + 10];
                ret[0] = 129;
                ret[1] = 127;
                for (int i = 0; i < 8; i++)
                {
                    // i = 0 writes the lowest byte to ret[9], so the eight length bytes in
                    // ret[2..9] end up most significant first.
                    ret[9 - i] = (byte)(((long)bytesRaw.Length >> (8 * i)) & 255);
                }
                Buffer.BlockCopy(bytesRaw, 0, ret, 10, bytesRaw.Length);
            }

            return ret;

        }
        /// <summary>
        /// Result of AnalyzeClientData. flag 1 with Masking_key means only a header was read.
        /// Otherwise retValue holds the decoded text and rest holds any bytes of a following frame.
        /// </summary>
        private class RetValue
        {
            public int flag { get; set; }
            public string retValue { get; set; }

            public byte[] Masking_key { get; set; }

            public byte[] rest { get; set; }
        }


    }
}
