// Stand-in for Module1, the native streaming engine that ObdeTix wraps, together with the phone
// it streams to. Neither can be had here, so this plain stand-in is compiled into ObdeTix in
// their place (see src/ObdeTix/ObdeTix.csproj). It keeps its state in the 200-byte
// ValrevioInterface block and starts a stand-in phone that connects to it over loopback when the
// engine is constructed. Only the members ObdeTix calls are here.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;

namespace ObdeTix
{
    internal static unsafe class Module1
    {
        /// <summary>
        /// What the engine keeps in its block.
        /// </summary>
        struct Engine
        {
            public IntPtr link;      // GCHandle of the Link to the phone; zero once no phone is connected
            public IntPtr routine;   // the request routine, an OnRequestRecvCppType pointer
            public int delay;        // last measured delay, ms
            public int bandwidth;    // last measured bandwidth, kbit/s
        }

        const int Burst = 64 * 1024;
        const int ReplyTimeout = 5000;

        public static void* @new(ulong size)
        {
            IntPtr block = Marshal.AllocHGlobal((IntPtr)(long)size);
            for (ulong i = 0; i < size; i++)
            {
                ((byte*)block)[i] = 0;
            }
            return (void*)block;
        }

        public static void delete(void* block, ulong size)
        {
            Marshal.FreeHGlobal((IntPtr)block);
        }

        public static void ValrevioInterfaceConstructor(ValrevioInterface* vi)
        {
            Engine* engine = (Engine*)vi;
            engine->link = GCHandle.ToIntPtr(GCHandle.Alloc(new Link(engine)));
        }

        public static void ValrevioInterfaceDestructor(ValrevioInterface* vi)
        {
            Disconnect((Engine*)vi);
        }

        public static void ciCSetOnRequestRecvRoutine(ValrevioInterface* vi, IntPtr routine)
        {
            ((Engine*)vi)->routine = routine;
        }

        public static void ciCStop(ValrevioInterface* vi)
        {
            Disconnect((Engine*)vi);
        }

        public static void ciCDisconnect(ValrevioInterface* vi)
        {
            Disconnect((Engine*)vi);
        }

        /// <summary>
        /// The stand-in engine encodes nothing, so it has no GPU encoder to offer.
        /// </summary>
        public static bool ciCSupportGpuEncoder(ValrevioInterface* vi)
        {
            return false;
        }

        /// <summary>
        /// The socket stack works when a socket can be opened and bound on loopback.
        /// </summary>
        public static bool ciCCheckWinSockState(ValrevioInterface* vi)
        {
            try
            {
                using (Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
                {
                    socket.Bind(new IPEndPoint(IPAddress.Loopback, 0));
                }
                return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        /// <summary>
        /// Sends timePerSeconds pings spread over one second and gives the mean round trip in
        /// whole milliseconds, rounded up; without force a figure already measured is given
        /// again. -1 when no phone is connected.
        /// </summary>
        public static int ciCDectectNetworkDelay(ValrevioInterface* vi, int timePerSeconds, int force)
        {
            Engine* engine = (Engine*)vi;
            Link link = LinkOf(engine);
            if (link == null)
            {
                return -1;
            }
            if (force == 0 && engine->delay > 0)
            {
                return engine->delay;
            }
            int count = Math.Max(1, timePerSeconds);
            Stopwatch watch = new Stopwatch();
            for (int i = 0; i < count; i++)
            {
                if (i > 0)
                {
                    Thread.Sleep(1000 / count);
                }
                watch.Start();
                string[] reply = link.Ask(w => w.Write("PING"));
                watch.Stop();
                if (reply == null)
                {
                    return -1;
                }
            }
            engine->delay = (int)Math.Ceiling(watch.Elapsed.TotalMilliseconds / count);
            return engine->delay;
        }

        /// <summary>
        /// Sends timePerSeconds bursts of 64 KiB, each acknowledged by the phone, and gives the
        /// rate in kbit/s, counting the time taken as at least atLeastDelay ms; without force a
        /// figure already measured is given again. -1 when no phone is connected.
        /// </summary>
        public static int ciCDectectNetworkBandwidth(ValrevioInterface* vi, int atLeastDelay, int timePerSeconds, int force)
        {
            Engine* engine = (Engine*)vi;
            Link link = LinkOf(engine);
            if (link == null)
            {
                return -1;
            }
            if (force == 0 && engine->bandwidth > 0)
            {
                return engine->bandwidth;
            }
            int count = Math.Max(1, timePerSeconds);
            byte[] data = new byte[Burst];
            new Random().NextBytes(data);
            Stopwatch watch = Stopwatch.StartNew();
            for (int i = 0; i < count; i++)
            {
                if (link.Ask(w => { w.Write("DATA"); w.Write(data.Length); w.Write(data); }) == null)
                {
                    return -1;
                }
            }
            double milliseconds = Math.Max(watch.Elapsed.TotalMilliseconds, atLeastDelay);
            engine->bandwidth = (int)Math.Min(int.MaxValue, (double)count * Burst * 8 / Math.Max(milliseconds, 0.001));
            return engine->bandwidth;
        }

        public static int ciCGetNetworkDelayFromAndroid(ValrevioInterface* vi)
        {
            return PhoneFigure((Engine*)vi, 1);
        }

        public static int ciCGetNetworkBandwidthFromAndroid(ValrevioInterface* vi)
        {
            return PhoneFigure((Engine*)vi, 2);
        }

        /// <summary>
        /// Asks the phone for the figures it measured itself: its own ping to the engine, and
        /// the rate of the bursts it has received (0 before any).
        /// </summary>
        static int PhoneFigure(Engine* engine, int index)
        {
            Link link = LinkOf(engine);
            string[] reply = link == null ? null : link.Ask(w => w.Write("FIGURES"));
            return reply == null ? -1 : int.Parse(reply[index]);
        }

        static Link LinkOf(Engine* engine)
        {
            return engine->link == IntPtr.Zero ? null : (Link)GCHandle.FromIntPtr(engine->link).Target;
        }

        static void Disconnect(Engine* engine)
        {
            Link link = LinkOf(engine);
            if (link != null)
            {
                link.Close();
                GCHandle.FromIntPtr(engine->link).Free();
                engine->link = IntPtr.Zero;
                engine->delay = 0;
                engine->bandwidth = 0;
            }
        }

        /// <summary>
        /// The engine's end of the loopback connection, with the stand-in phone at the other end.
        /// </summary>
        sealed class Link
        {
            readonly Engine* engine;
            readonly TcpClient client;
            readonly BinaryWriter writer;
            readonly BlockingCollection<string[]> replies = new BlockingCollection<string[]>();
            bool closed;

            public Link(Engine* engine)
            {
                this.engine = engine;
                TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                Phone phone = new Phone(((IPEndPoint)listener.LocalEndpoint).Port);
                client = listener.AcceptTcpClient();
                listener.Stop();
                client.NoDelay = true;
                writer = new BinaryWriter(client.GetStream());
                Start(Receive);
                Start(phone.Run);
            }

            static void Start(ThreadStart routine)
            {
                new Thread(routine) { IsBackground = true }.Start();
            }

            /// <summary>
            /// Sends one message and waits for the phone's reply; null when none comes.
            /// </summary>
            public string[] Ask(Action<BinaryWriter> message)
            {
                string[] reply;
                try
                {
                    lock (writer)
                    {
                        message(writer);
                        writer.Flush();
                    }
                    return replies.TryTake(out reply, ReplyTimeout) ? reply : null;
                }
                catch (IOException)
                {
                    return null;
                }
            }

            void Receive()
            {
                try
                {
                    BinaryReader reader = new BinaryReader(client.GetStream());
                    while (true)
                    {
                        string[] message = reader.ReadString().Split(' ');
                        if (message[0] == "PING")
                        {
                            lock (writer)
                            {
                                writer.Write("PONG");
                                writer.Flush();
                            }
                        }
                        else if (message[0] == "REQUEST")
                        {
                            Deliver(string.Join(" ", message, 1, message.Length - 1));
                        }
                        else
                        {
                            replies.Add(message);
                        }
                    }
                }
                catch (Exception)
                {
                    // The connection is closed.
                }
            }

            void Deliver(string request)
            {
                lock (this)
                {
                    if (closed || engine->routine == IntPtr.Zero)
                    {
                        return;
                    }
                    IntPtr text = Marshal.StringToHGlobalAnsi(request);
                    try
                    {
                        Marshal.GetDelegateForFunctionPointer<OnRequestRecvCppType>(engine->routine)(text);
                    }
                    finally
                    {
                        Marshal.FreeHGlobal(text);
                    }
                }
            }

            public void Close()
            {
                lock (this)
                {
                    closed = true;
                    client.Close();
                }
            }
        }

        /// <summary>
        /// The stand-in phone: answers pings and bursts, measures what it sees, and sends a
        /// request for a key frame every second while it is connected.
        /// </summary>
        sealed class Phone
        {
            readonly TcpClient client;
            readonly BinaryWriter writer;
            long received;
            double receivingMilliseconds;

            public Phone(int port)
            {
                client = new TcpClient();
                client.NoDelay = true;
                client.Connect(IPAddress.Loopback, port);
                writer = new BinaryWriter(client.GetStream());
            }

            void Send(string message)
            {
                lock (writer)
                {
                    writer.Write(message);
                    writer.Flush();
                }
            }

            public void Run()
            {
                Timer requests = null;
                try
                {
                    int frame = 0;
                    requests = new Timer(state => Send("REQUEST keyframe " + Interlocked.Increment(ref frame)), null, 1000, 1000);
                    BinaryReader reader = new BinaryReader(client.GetStream());
                    while (true)
                    {
                        string message = reader.ReadString();
                        if (message == "PING")
                        {
                            Send("PONG");
                        }
                        else if (message == "DATA")
                        {
                            Stopwatch watch = Stopwatch.StartNew();
                            int length = reader.ReadInt32();
                            received += reader.ReadBytes(length).Length;
                            receivingMilliseconds += watch.Elapsed.TotalMilliseconds;
                            Send("ACK");
                        }
                        else if (message == "FIGURES")
                        {
                            Stopwatch watch = Stopwatch.StartNew();
                            Send("PING");
                            if (reader.ReadString() != "PONG")
                            {
                                break;
                            }
                            int delay = (int)Math.Ceiling(watch.Elapsed.TotalMilliseconds);
                            int bandwidth = received == 0 ? 0 : (int)Math.Min(int.MaxValue, received * 8 / Math.Max(receivingMilliseconds, 0.001));
                            Send("FIGURES " + delay + " " + bandwidth);
                        }
                    }
                }
                catch (Exception)
                {
                    // The engine closed the connection.
                }
                finally
                {
                    if (requests != null)
                    {
                        requests.Dispose();
                    }
                    client.Close();
                }
            }
        }
    }
}
