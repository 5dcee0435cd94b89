/*
 * Tests the static socket server over loopback TCP from two sides. As a client program, a test
 * registers with proID and moduleID joined by Sep and then exchanges raw text. As a page, it
 * completes a WebSocket handshake and sends masked frames. ServerFixture starts the server once
 * for the class and records the port the server is expected to bind. Helpers build frames and read
 * until expected text arrives, so the tests cover relaying in both directions, every length form,
 * split and combined frames, unmatched pairs, bad registration and exhausted ports.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using SocketServer;
using Xunit;

namespace Tests
{
    /// <summary>Starts the static server once, joined as the example joins it.</summary>
    public class ServerFixture
    {
        public int Port { get; }

        public ServerFixture()
        {
            // The callbacks are set before StartServer, as in the example, so page and client
            // traffic is forwarded.
            LocalWebSocketServer.GetWebMsg = LocalWebSocketServer.SendMessageToClient;
            LocalWebSocketServer.GetClientMsg = LocalWebSocketServer.SendMessageToWeb;
            // the first port that nobody listens on is the one the server binds
            Port = Enumerable.Range(15321, 5).First(p =>
            {
                // A successful connect means the port is taken; a refused connect throws
                // SocketException and marks the port as free.
                try { using (new TcpClient("127.0.0.1", p)) return false; }
                catch (SocketException) { return true; }
            });
            // A successful start is expected to return 0. Because xUnit builds the fixture once
            // per test class, every test shares this running server.
            Assert.Equal(0, LocalWebSocketServer.StartServer());
        }
    }

    public class SocketServerTests : IClassFixture<ServerFixture>
    {
        /// <summary>
        /// Separates proID, moduleID and message text in registrations and in page messages.
        /// </summary>
        private const char Sep = (char)1;
        private readonly ServerFixture server;

        public SocketServerTests(ServerFixture server)
        {
            this.server = server;
        }

        private Socket Connect()
        {
            // With ReceiveTimeout set, a Receive that gets no data throws after 10 s instead of
            // blocking the test forever.
            var s = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp) { NoDelay = true, ReceiveTimeout = 10000 };
            s.Connect(IPAddress.Loopback, server.Port);
            return s;
        }

        /// <summary>
        /// Sends raw UTF-8 with no framing; it is used for client program traffic and for the HTTP
        /// handshake.
        /// </summary>
        private static void Send(Socket s, string text) => s.Send(Encoding.UTF8.GetBytes(text));

        /// <summary>Reads until the text received contains expected, or 10 s have passed.</summary>
        private static string ReadUntil(Socket s, string expected)
        {
            var text = new StringBuilder();
            var buf = new byte[65536];
            var end = DateTime.Now.AddSeconds(10);
            // Stops when the expected text has arrived, when the deadline passes, or when Receive
            // returns 0 because the peer closed. The caller checks the result, so a timeout shows
            // up as a failed assertion.
            while (!text.ToString().Contains(expected) && DateTime.Now < end)
            {
                int n = s.Receive(buf);
                if (n == 0)
                    break;
                text.Append(Encoding.UTF8.GetString(buf, 0, n));
            }
            return text.ToString();
        }

        private Socket Client(string proID, string moduleID)
        {
            var s = Connect();
            Send(s, proID + Sep + moduleID);
            // Registration only counts once the server answers with LgClientOK.
            Assert.Contains("LgClientOK", ReadUntil(s, "LgClientOK"));
            return s;
        }

        /// <summary>A web page's socket after its handshake, with the server's reply.</summary>
        private Socket Page(out string reply)
        {
            var s = Connect();
            Send(s, "GET /chat HTTP/1.1\r\nHost: 127.0.0.1\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Key: dGhlIHNhbXBsZSBub25jZQ==\r\nSec-WebSocket-Version: 13\r\n\r\n");
            // The blank line marks the end of the HTTP response headers.
            reply = ReadUntil(s, "\r\n\r\n");
            return s;
        }

        private Socket Page() => Page(out _);

        /// <summary>A masked client text frame, its header and payload apart.</summary>
        private static (byte[] Header, byte[] Payload) Frame(string text)
        {
            var data = Encoding.UTF8.GetBytes(text);
            var mask = new byte[] { 0x12, 0x34, 0x56, 0x78 };
            // 0x81 sets FIN and the text opcode.
            var header = new List<byte> { 0x81 };
            // The 0x80 mask bit marks the frame as masked. A length of 126 or more switches to an
            // extended length field. For example, "pro", Sep, "both", Sep and 1500 x's make 1509
            // bytes, which gives 126, 0x05, 0xE5.
            if (data.Length < 126)
                header.Add((byte)(0x80 | data.Length));
            else if (data.Length < 65536)
                header.AddRange(new byte[] { 0x80 | 126, (byte)(data.Length >> 8), (byte)data.Length });
            else
                header.AddRange(new byte[] { 0x80 | 127, 0, 0, 0, 0, (byte)(data.Length >> 24), (byte)(data.Length >> 16), (byte)(data.Length >> 8), (byte)data.Length });
            header.AddRange(mask);
            // Each payload byte is XORed with mask[i % 4], so the server must apply the same four
            // bytes to recover the text.
            return (header.ToArray(), data.Select((b, i) => (byte)(b ^ mask[i % 4])).ToArray());
        }

        private static void SendFrame(Socket s, string text)
        {
            var f = Frame(text);
            s.Send(f.Header.Concat(f.Payload).ToArray());
        }

        [Fact]
        public void HandshakeAnswersRfc6455SampleKey()
        {
            var s = Page(out var reply);
            Assert.StartsWith("HTTP/1.1 101 ", reply);
            // The accept value is the base64 SHA-1 of the key joined with the fixed WebSocket
            // GUID.
            Assert.Contains("Sec-WebSocket-Accept: s3pPLMBiTxaQ9kYGzzhZRbK+xOo=\r\n", reply);
            s.Close();
        }

        [Fact]
        public void PageAndClientExchangeTextBothWays()
        {
            var client = Client("pro", "both");
            var page = Page();

            // Only the text after the second Sep is expected to reach the client.
            SendFrame(page, "pro" + Sep + "both" + Sep + "to client");
            Assert.Contains("to client", ReadUntil(client, "to client"));

            Send(client, "to page");
            var frame = new byte[64];
            int n = page.Receive(frame);
            // Frames from server to page are unmasked: 0x81, then length 7, then the seven bytes.
            Assert.Equal(new byte[] { 0x81, 7 }.Concat(Encoding.UTF8.GetBytes("to page")), frame.Take(n));

            // 16-bit length frame whose header arrives apart from its payload
            var text = new string('x', 1500);
            var f = Frame("pro" + Sep + "both" + Sep + text);
            page.Send(f.Header);
            // The pause lets the server receive the 16-bit header before any of its payload.
            Thread.Sleep(300);
            page.Send(f.Payload);
            Assert.Contains(text, ReadUntil(client, text));

            client.Close();
            page.Close();
        }

        /// <summary>Reads exactly count bytes.</summary>
        private static byte[] ReadBytes(Socket s, int count)
        {
            var buf = new byte[count];
            for (int n = 0; n < count; )
                n += s.Receive(buf, n, count - n, SocketFlags.None);
            return buf;
        }

        [Fact]
        public void FramesThatDoNotMatchOneReceiveReachTheClient()
        {
            var client = Client("pro", "long");
            var page = Page();

            // 64-bit length form
            var text = new string('y', 70000);
            // A payload of 70009 bytes needs the 64-bit length form and spans several receives on
            // the server.
            SendFrame(page, "pro" + Sep + "long" + Sep + text);
            Assert.Contains(text, ReadUntil(client, text));

            // payload split after its first bytes
            text = new string('z', 500);
            var f = Frame("pro" + Sep + "long" + Sep + text);
            // The header and the first 200 payload bytes arrive alone, so the server must wait for
            // the other 300.
            page.Send(f.Header.Concat(f.Payload.Take(200)).ToArray());
            Thread.Sleep(300);
            page.Send(f.Payload.Skip(200).ToArray());
            Assert.Contains(text, ReadUntil(client, text));

            // two frames in one send
            var first = Frame("pro" + Sep + "long" + Sep + "first;");
            var second = Frame("pro" + Sep + "long" + Sep + "second;");
            page.Send(first.Header.Concat(first.Payload).Concat(second.Header).Concat(second.Payload).ToArray());
            // Client traffic has no delimiters, so both payloads arrive one after the other.
            Assert.Contains("first;second;", ReadUntil(client, "second;"));

            client.Close();
            page.Close();
        }

        [Fact]
        public void LongMessagesReachThePageInTheShortestLengthForm()
        {
            var page = Page();
            // The page registers with a pair and no text. The sleep lets that registration take
            // effect before SendMessageToWeb targets the pair.
            SendFrame(page, "pro" + Sep + "wide");
            Thread.Sleep(300);

            LocalWebSocketServer.SendMessageToWeb("pro", "wide", new string('a', 65535));
            // 65535 is the largest length that the 16-bit form holds: 126, then 0xFF, 0xFF.
            Assert.Equal(new byte[] { 0x81, 126, 0xFF, 0xFF }, ReadBytes(page, 4));
            Assert.Equal(new string('a', 65535), Encoding.UTF8.GetString(ReadBytes(page, 65535)));

            LocalWebSocketServer.SendMessageToWeb("pro", "wide", new string('b', 70000));
            // 70000 is 0x011170, so the 64-bit form ends with the bytes 0x01, 0x11, 0x70.
            Assert.Equal(new byte[] { 0x81, 127, 0, 0, 0, 0, 0, 0x01, 0x11, 0x70 }, ReadBytes(page, 10));
            Assert.Equal(new string('b', 70000), Encoding.UTF8.GetString(ReadBytes(page, 70000)));

            page.Close();
        }

        [Fact]
        public void AcceptGoesOnAfterConnectionsResetBeforeTheirAccept()
        {
            for (int i = 0; i < 30; i++)
            {
                // A zero linger time makes Close reset the connection, often before the server
                // accepts it.
                var reset = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp) { LingerState = new LingerOption(true, 0) };
                reset.Connect(IPAddress.Loopback, server.Port);
                reset.Close();
            }
            // Registering after 30 resets shows that the accept loop kept running.
            Client("pro", "after").Close();
        }

        [Fact]
        public void MessageOfAnotherPairIsNotDelivered()
        {
            var client = Client("pro", "mine");
            var page = Page();
            SendFrame(page, "pro" + Sep + "other" + Sep + "not for client");
            Thread.Sleep(300);
            SendFrame(page, "pro" + Sep + "mine" + Sep + "for client");
            // The message for moduleID "other" was sent first, so it would come before "for
            // client" if it had been delivered.
            Assert.DoesNotContain("not for client", ReadUntil(client, "for client"));

            LocalWebSocketServer.SendMessageToWeb("pro", "none", "not for page");
            LocalWebSocketServer.SendMessageToWeb("pro", "mine", "for page");
            var frame = new byte[64];
            int n = page.Receive(frame);
            // Offset 2 skips the two-byte header of a short frame; the "none" message must not
            // arrive first.
            Assert.Equal("for page", Encoding.UTF8.GetString(frame, 2, n - 2));

            client.Close();
            page.Close();
        }

        [Fact]
        public void FirstMessageThatIsNotRegistrationIsAnsweredWebClose()
        {
            var s = Connect();
            Send(s, "hello");
            // The reply must be exactly "WebClose", with no LgClientOK before it.
            Assert.Equal("WebClose", ReadUntil(s, "WebClose"));
            // Receive returning 0 means the server closed the connection.
            Assert.Equal(0, s.Receive(new byte[16]));
            s.Close();
        }

        [Fact]
        public void SweepSendsLgClientOKToRegisteredClient()
        {
            var client = Client("pro", "sweep");
            // Registration already consumed one LgClientOK; the test waits up to 10 s for another
            // one.
            Assert.Contains("LgClientOK", ReadUntil(client, "LgClientOK"));
            client.Close();
        }

        [Fact]
        public void StartServerReturnsMinusOneWhenAllPortsAreTaken()
        {
            // Every port in the range except the server's own is held, so a second StartServer
            // call finds all five ports taken.
            var held = Enumerable.Range(15321, 5).Where(p => p != server.Port).Select(p => new TcpListener(IPAddress.Loopback, p)).ToList();
            try
            {
                held.ForEach(l => l.Start());
                Assert.Equal(-1, LocalWebSocketServer.StartServer());
            }
            finally
            {
                held.ForEach(l => l.Stop());
            }
        }
    }
}
