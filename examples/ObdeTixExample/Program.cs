/*
 * Drives the ObdeTix engine from a console. It registers a callback that prints each phone
 * request, then prints the socket check, GPU encoder support, measured delay and bandwidth, and
 * the phone's own figures. It waits, stops and disconnects, and measures delay again. The using
 * block disposes the engine at the end.
 */
using System;
using System.Threading;

namespace ObdeTixExample
{
    class Program
    {
        static void Main()
        {
            using (ObdeTix.ObdeTix engine = new ObdeTix.ObdeTix())
            {
                engine.setOnRequestRecvRoutine(request => Console.WriteLine("request from the phone: " + request));
                Console.WriteLine("socket stack usable: " + engine.CheckWinSockState());
                Console.WriteLine("GPU encoder: " + engine.SupportGpuEncoder());
                Console.WriteLine("network delay: " + engine.DectectNetworkDelay(10, 1) + " ms");
                Console.WriteLine("network bandwidth: " + engine.DectectNetworkBandwidth(1, 10, 1) + " kbit/s");
                Console.WriteLine("phone's delay: " + engine.GetNetworkDelayFromAndroid() + " ms");
                Console.WriteLine("phone's bandwidth: " + engine.GetNetworkBandwidthFromAndroid() + " kbit/s");
                Thread.Sleep(1500);
                engine.Stop();
                engine.Disconnect();
                // Runs after Disconnect, so it prints what the engine returns with no connection.
                Console.WriteLine("delay after disconnecting: " + engine.DectectNetworkDelay(10, 1));
            }
        }
    }
}
