/*
 * Builds a fresh ObdeTix.ObdeTix in each test and checks disposal, forced delay and bandwidth
 * measurements, the phone's own figures, the socket and encoder checks, the effect of Stop and
 * Disconnect, and the delivery of phone requests to a registered routine.
 */
using System.Threading;
using Xunit;

namespace Valrevio.Tests
{
    public class ObdeTixTests
    {
        [Fact]
        public void DisposingTwiceIsHarmless()
        {
            // The test has no assertion, so it fails only if the second Dispose throws.
            ObdeTix.ObdeTix engine = new ObdeTix.ObdeTix();
            engine.Dispose();
            engine.Dispose();
        }

        [Fact]
        public void MeasuresDelayAndBandwidthOverTheConnection()
        {
            using (ObdeTix.ObdeTix engine = new ObdeTix.ObdeTix())
            {
                // The last argument 1 forces a fresh measurement, and the lower bound of 1 rules
                // out the -1 that the engine gives once no phone is connected.
                Assert.InRange(engine.DectectNetworkDelay(5, 1), 1, 1000);
                Assert.InRange(engine.DectectNetworkBandwidth(0, 4, 1), 1, int.MaxValue);
                // atLeastDelay is the least time the measurement counts: 4 bursts of 64 KiB
                // over at least 10 s come to at most 209 kbit/s.
                Assert.InRange(engine.DectectNetworkBandwidth(10000, 4, 1), 1, 4 * 64 * 1024 * 8 / 10000);
            }
        }

        [Fact]
        public void GivesThePhonesOwnFigures()
        {
            using (ObdeTix.ObdeTix engine = new ObdeTix.ObdeTix())
            {
                // The order of these calls matters: the phone has received no data before any
                // bandwidth measurement, so its figure is exactly 0, and it must be positive only
                // after the forced measurement that follows.
                Assert.Equal(0, engine.GetNetworkBandwidthFromAndroid());
                engine.DectectNetworkBandwidth(0, 4, 1);
                Assert.InRange(engine.GetNetworkBandwidthFromAndroid(), 1, int.MaxValue);
                Assert.InRange(engine.GetNetworkDelayFromAndroid(), 1, 1000);
            }
        }

        [Fact]
        public void ChecksTheSocketStackAndTheEncoder()
        {
            using (ObdeTix.ObdeTix engine = new ObdeTix.ObdeTix())
            {
                Assert.True(engine.CheckWinSockState());
                Assert.False(engine.SupportGpuEncoder());
            }
        }

        [Fact]
        public void StopAndDisconnectLeaveNoPhoneToMeasure()
        {
            using (ObdeTix.ObdeTix stopped = new ObdeTix.ObdeTix())
            using (ObdeTix.ObdeTix disconnected = new ObdeTix.ObdeTix())
            {
                stopped.Stop();
                disconnected.Disconnect();
                // Stop and Disconnect each leave the engine with no phone, so every measurement
                // after them gives -1.
                Assert.Equal(-1, stopped.DectectNetworkDelay(5, 1));
                Assert.Equal(-1, disconnected.DectectNetworkBandwidth(0, 4, 1));
                Assert.Equal(-1, disconnected.GetNetworkDelayFromAndroid());
            }
        }

        [Fact]
        public void RequestsFromThePhoneReachTheRoutine()
        {
            using (ObdeTix.ObdeTix engine = new ObdeTix.ObdeTix())
            using (ManualResetEventSlim received = new ManualResetEventSlim())
            {
                string request = null;
                // The routine runs on another thread; waiting on the event for up to 5 s also
                // makes its write to request visible here before StartsWith reads it.
                engine.setOnRequestRecvRoutine(text => { request = text; received.Set(); });
                Assert.True(received.Wait(5000));
                Assert.StartsWith("keyframe", request);
            }
        }
    }
}
