using RemoteViewer;
using RemoteViewer.Enums;
using RemoteViewer.Interfaces;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ACS800Application.Controls
{
    /// <summary>
    /// Shows the drive panel's screen through RemoteViewerApplication and sends it touches while
    /// remote control is unlocked. Pixels arrive as 8-bit grey, RGB565 as a little-endian ushort,
    /// RGB888 as R, G, B, or JPEG data after its length.
    /// </summary>
    public class TouchScreenViewerControlWPF : Grid, IProtocolListener
    {
        private readonly Image screen = new Image { Stretch = Stretch.Uniform };
        private readonly TextBlock status = new TextBlock { Margin = new Thickness(8), Foreground = Brushes.DarkRed, TextWrapping = TextWrapping.Wrap, IsHitTestVisible = false };
        private int displayWidth = 640;
        private int displayHeight = 480;
        private int screenWidth;
        private int screenHeight;

        /// <summary>
        /// Default constructor
        /// </summary>
        public TouchScreenViewerControlWPF()
        {
            Children.Add(screen);
            Children.Add(status);
            screen.MouseLeftButtonDown += Screen_MouseLeftButtonDown;
            screen.MouseLeftButtonUp += Screen_MouseLeftButtonUp;
        }

        /// <summary>
        /// Size of the viewer, which is also the preferred size asked of the panel on connecting
        /// </summary>
        public int DisplayWidth
        {
            get => displayWidth;
            set
            {
                displayWidth = value;
                Width = Math.Max(value, 0);
            }
        }

        public int DisplayHeight
        {
            get => displayHeight;
            set
            {
                displayHeight = value;
                Height = Math.Max(value, 0);
            }
        }

        /// <summary>
        /// The last frame shown, or null before the first one
        /// </summary>
        public System.Drawing.Bitmap RawBitmap
        {
            get
            {
                if (!(screen.Source is BitmapSource source))
                {
                    return null;
                }
                var encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(source));
                var stream = new MemoryStream();
                encoder.Save(stream);
                // The bitmap reads from the stream for as long as it lives, so it stays open.
                return new System.Drawing.Bitmap(stream);
            }
        }

        /// <summary>
        /// Connects to the panel at host and port, with this control as the protocol's listener
        /// </summary>
        public void Connect(string host, int port)
        {
            RemoteViewerApplication application = RemoteViewerApplication.GetInstance();
            application.PreferredWidth = DisplayWidth;
            application.PreferredHeight = DisplayHeight;
            application.CreateGeniusProtocol(host, port);
            application.StartGeniusProtocol(this);
        }

        /// <summary>
        /// Stops and destroys the protocol
        /// </summary>
        public void Destroy()
        {
            RemoteViewerApplication application = RemoteViewerApplication.GetInstance();
            application.StopGeniusProtocol(this);
            application.DestroyGeniusProtocol();
        }

        #region IProtocolListener
        public void OnConnect()
        {
            Dispatcher.BeginInvoke(new Action(() => status.Text = string.Empty));
        }

        public void OnLoginRequired()
        {
            Dispatcher.BeginInvoke(new Action(() => status.Text = "The drive's panel asks for a login."));
        }

        public void OnError(ProtocolError error, bool willThreadTerminate)
        {
            string text = "Panel connection: " + error + (willThreadTerminate ? " (stopped)" : " (trying again)");
            Dispatcher.BeginInvoke(new Action(() => status.Text = text));
        }

        /// <summary>
        /// Called on the protocol's thread, which reuses the array for the next frame, so the
        /// frame is copied before it is drawn on the UI thread
        /// </summary>
        public void OnFrame(byte[] frameData)
        {
            GeniusProtocol protocol = RemoteViewerApplication.GetInstance().GeniusProtocol;
            if (protocol == null)
            {
                return;
            }
            int width = protocol.ScreenWidth;
            int height = protocol.ScreenHeight;
            ColorMode colorMode = protocol.ColorMode;
            byte[] frame = (byte[])frameData.Clone();
            Dispatcher.BeginInvoke(new Action(() => DrawFrame(frame, width, height, colorMode)));
        }
        #endregion

        private void DrawFrame(byte[] frame, int width, int height, ColorMode colorMode)
        {
            BitmapSource source;
            if (colorMode == ColorMode.JPEG)
            {
                int length = BitConverter.ToInt32(frame, 0);
                source = BitmapFrame.Create(new MemoryStream(frame, 4, length), BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
            }
            else
            {
                PixelFormat format = colorMode == ColorMode.GrayScale8Bit ? PixelFormats.Gray8
                    : colorMode == ColorMode.RGB565 ? PixelFormats.Bgr565
                    : PixelFormats.Rgb24;
                source = BitmapSource.Create(width, height, 96, 96, format, null, frame, width * ColorModeUtil.BytesPerPixel(colorMode));
            }
            screenWidth = width;
            screenHeight = height;
            screen.Source = source;
        }

        /// <summary>
        /// Turns a mouse position on the shown image into the panel's coordinates
        /// </summary>
        private Point ToDevice(MouseButtonEventArgs e)
        {
            Point position = e.GetPosition(screen);
            return new Point(position.X * screenWidth / screen.ActualWidth, position.Y * screenHeight / screen.ActualHeight);
        }

        private void Screen_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            GeniusProtocol protocol = RemoteViewerApplication.GetInstance().GeniusProtocol;
            if (protocol != null && ACS800ViewModelLibrary.IoC.Application.IsControlUnlocked)
            {
                Point point = ToDevice(e);
                protocol.OnTouchDown((int)point.X, (int)point.Y);
                screen.CaptureMouse();
            }
        }

        private void Screen_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            GeniusProtocol protocol = RemoteViewerApplication.GetInstance().GeniusProtocol;
            screen.ReleaseMouseCapture();
            if (protocol != null && ACS800ViewModelLibrary.IoC.Application.IsControlUnlocked)
            {
                Point point = ToDevice(e);
                protocol.OnTouchUp((int)point.X, (int)point.Y);
            }
        }
    }
}
