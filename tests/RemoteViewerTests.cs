using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using ACS800DriveStandIn;
using RemoteViewer;
using RemoteViewer.Enums;
using RemoteViewer.Interfaces;
using Xunit;

namespace ACS800.Tests
{
    /// <summary>
    /// Records protocol callbacks, which arrive on the protocol's thread, in a form the test thread
    /// can wait on.
    /// </summary>
    public class RecordingListener : IProtocolListener
    {
        public readonly ManualResetEventSlim Connected = new ManualResetEventSlim();
        public readonly ManualResetEventSlim LoginRequired = new ManualResetEventSlim();
        /// <summary>
        /// A blocking collection lets a test wait, with a timeout, for an error that has not yet
        /// arrived.
        /// </summary>
        public readonly BlockingCollection<Tuple<ProtocolError, bool>> Errors = new BlockingCollection<Tuple<ProtocolError, bool>>();
        public Func<byte[], bool> FrameIsExpected = frame => true;
        public int Frames, Mismatches;
        public byte[] LastFrame;

        public void OnConnect() => Connected.Set();
        public void OnLoginRequired() => LoginRequired.Set();
        public void OnError(ProtocolError error, bool willThreadTerminate) => Errors.Add(Tuple.Create(error, willThreadTerminate));

        public void OnFrame(byte[] frameData)
        {
            // Copied so LastFrame keeps this frame's bytes even if the passed array changes
            // afterwards.
            LastFrame = (byte[])frameData.Clone();
            if (!FrameIsExpected(frameData))
                Interlocked.Increment(ref Mismatches);
            // Counted after the check, so once WaitForFrames sees the new count, Mismatches
            // already includes this frame.
            Interlocked.Increment(ref Frames);
        }

        public void WaitForFrames(int count)
        {
            // Counts only frames from now on. With Frames at 8 and count 5, it waits for 13.
            int target = Frames + count;
            Assert.True(SpinWait.SpinUntil(() => Frames >= target, 10000), "frames stopped arriving");
        }
    }

    // RemoteViewerApplication holds one protocol for the whole process, so these run one by one.
    public class RemoteViewerApplicationTests : IDisposable
    {
        readonly PanelServer panel = new PanelServer();
        readonly RecordingListener listener = new RecordingListener();
        RemoteViewerApplication application;
        int port;

        /// <summary>
        /// Port 0 lets the panel take a free port and return it. The reset makes each test build a
        /// new application instance before the preferred size is set.
        /// </summary>
        RemoteViewerApplication StartViewer(int preferredWidth, int preferredHeight)
        {
            port = panel.Start(0);
            RemoteViewerApplication.ResetInstance();
            application = RemoteViewerApplication.GetInstance();
            application.PreferredWidth = preferredWidth;
            application.PreferredHeight = preferredHeight;
            application.CreateGeniusProtocol("127.0.0.1", port);
            application.StartGeniusProtocol(listener);
            return application;
        }

        /// <summary>
        /// Stops before destroying. The null checks cover a test that failed before StartViewer.
        /// </summary>
        public void Dispose()
        {
            application?.StopGeniusProtocol(listener);
            application?.DestroyGeniusProtocol();
            panel.Stop();
        }

        [Fact]
        public void ConnectsAndDecodesEveryFrameTheDeviceSends()
        {
            // Every decoded frame must equal, byte for byte, the frame the panel last sent.
            listener.FrameIsExpected = frame => frame.SequenceEqual(panel.LastFrame);
            StartViewer(120, 200);
            Assert.True(listener.Connected.Wait(5000));
            GeniusProtocol protocol = application.GeniusProtocol;
            // the taller-than-wide preferred size is turned to landscape
            Assert.Equal(200, protocol.ScreenWidth);
            Assert.Equal(120, protocol.ScreenHeight);
            // Three bytes per pixel, which the pixel offset in the touch test relies on.
            Assert.Equal(ColorMode.RGB888, protocol.ColorMode);

            listener.WaitForFrames(8);
            Assert.Equal(0, listener.Mismatches);

            // a full refresh in between leaves the stream in step
            protocol.ForceRefresh();
            // Frames still in flight around the refresh are let through before the mismatch count
            // is cleared, so only later frames are judged.
            Thread.Sleep(300);
            listener.Mismatches = 0;
            listener.WaitForFrames(5);
            Assert.Equal(0, listener.Mismatches);

            // updates that carry the whole frame uncompressed
            panel.SendsUncompressed = true;
            listener.WaitForFrames(5);
            Assert.Equal(0, listener.Mismatches);
            Assert.Empty(listener.Errors);

            // destroyed while running, a new protocol starts again
            application.DestroyGeniusProtocol();
            Assert.Null(application.GeniusProtocol);
            // Cleared so the wait below sees the new protocol's connect, not the first one.
            listener.Connected.Reset();
            application.CreateGeniusProtocol("127.0.0.1", port);
            application.StartGeniusProtocol(listener);
            Assert.True(listener.Connected.Wait(5000));
        }

        [Fact]
        public void TouchesReachTheDeviceAtTheirCoordinates()
        {
            StartViewer(160, 100);
            Assert.True(listener.Connected.Wait(5000));
            listener.WaitForFrames(1);
            GeniusProtocol protocol = application.GeniusProtocol;

            Assert.True(protocol.OnTouchDown(30, 40));
            // A second press while one is held returns false and sends nothing, so the panel
            // records a single press.
            Assert.False(protocol.OnTouchDown(31, 41));     // already pressed
            Assert.True(protocol.OnTouchUp(30, 40));
            listener.WaitForFrames(3);

            Assert.Equal(new[] { "press 30,40", "release 30,40" }, panel.Touches);
            // Row 40 of a 160-wide screen, column 30, three bytes per pixel: (40 × 160 + 30) × 3 =
            // 19290.
            int offset = (40 * 160 + 30) * 3;
            Assert.Equal(new byte[] { 255, 255, 255 }, listener.LastFrame.Skip(offset).Take(3));
        }

        [Fact]
        public void LogsInWithTheRightCredentialsAndStopsOnWrongOnes()
        {
            panel.UserName = "operator";
            panel.Password = "1234";
            StartViewer(160, 100);
            Assert.True(listener.LoginRequired.Wait(5000));
            application.GeniusProtocol.Login("operator", "1234");
            Assert.True(listener.Connected.Wait(5000));
            listener.WaitForFrames(2);
            // The same application is reused for the refused login, so the first protocol is
            // stopped and destroyed first.
            application.StopGeniusProtocol(listener);
            application.DestroyGeniusProtocol();

            var refused = new RecordingListener();
            application.CreateGeniusProtocol("127.0.0.1", panel.Start(0));
            application.StartGeniusProtocol(refused);
            Assert.True(refused.LoginRequired.Wait(5000));
            // Cleared so the wait below can show that no second login request follows.
            refused.LoginRequired.Reset();
            application.GeniusProtocol.Login("operator", "wrong");

            Assert.True(refused.Errors.TryTake(out var error, 5000));
            // True means the protocol thread ends after this error.
            Assert.Equal(Tuple.Create(ProtocolError.IncorrectCredentials, true), error);
            // the thread has ended: no new connection asks for a login again
            Assert.False(refused.LoginRequired.Wait(2000));
            Assert.False(refused.Connected.IsSet);
            Assert.False(application.GeniusProtocol.IsConnected());
        }
    }

    public class GeniusProtocolTests
    {
        [Fact]
        public void AnOlderServerIsSentNoPreferredSizeAndPicksItsScreen()
        {
            // A version 3 server is sent no preferred size, so the screen stays at the server's
            // 640 × 480.
            var panel = new PanelServer { ServerVersion = 3 };
            var listener = new RecordingListener();
            // the 5000 ms request timeout that RemoteViewerApplication gives, for the full-size screen
            var protocol = new GeniusProtocol("127.0.0.1", panel.Start(0), 5000) { PreferredWidth = 100, PreferredHeight = 50 };
            protocol.AddProtocolListener(listener);
            protocol.StartCommunication();
            try
            {
                Assert.True(listener.Connected.Wait(5000));
                listener.WaitForFrames(2);
                Assert.Equal(640, protocol.ScreenWidth);
                Assert.Equal(480, protocol.ScreenHeight);
                Assert.Empty(listener.Errors);
            }
            finally
            {
                // Aborted in finally so the protocol thread stops even when an assertion fails.
                protocol.AbortConnection();
                panel.Stop();
            }
        }

        /// <summary>
        /// AirPlusConnected is the only refusal here that leaves the thread running. In no case is
        /// Connected signalled.
        /// </summary>
        [Theory]
        [InlineData(7, 0, ProtocolError.NewVersionAvailable, true)]
        [InlineData(6, 1, ProtocolError.DisabledByUser, true)]
        [InlineData(6, 2, ProtocolError.MaximumConnectionsExceeded, true)]
        [InlineData(6, 3, ProtocolError.RemoteError, true)]
        [InlineData(6, 4, ProtocolError.AirPlusConnected, false)]
        public void RefusalsReachTheListenerAsTheirError(int version, int status, ProtocolError expected, bool terminates)
        {
            var panel = new PanelServer { ServerVersion = (ushort)version, Status = (ushort)status };
            var listener = new RecordingListener();
            var protocol = new GeniusProtocol("127.0.0.1", panel.Start(0));
            protocol.AddProtocolListener(listener);
            protocol.StartCommunication();
            try
            {
                Assert.True(listener.Errors.TryTake(out var error, 10000));
                Assert.Equal(Tuple.Create(expected, terminates), error);
                Assert.False(listener.Connected.IsSet);
            }
            finally
            {
                protocol.AbortConnection();
                panel.Stop();
            }
        }
    }
}
