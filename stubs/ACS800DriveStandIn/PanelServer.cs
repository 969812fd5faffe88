// Stand-in for the drive's operator panel (a device that can't be had here): it speaks the
// remote-viewer protocol that RemoteViewer.GeniusProtocol writes and reads, little endian,
// on 127.0.0.1, and serves a generated screen on which touches are marked.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace ACS800DriveStandIn
{
    public class PanelServer : LoopbackServer
    {
        const int MaxRun = 16383;      // a compression code holds the pixel count in 14 bits
        const int FrameIntervalMS = 50;

        readonly object frameLock = new object();
        readonly List<int[]> marks = new List<int[]>();

        public ushort ServerVersion = 6;
        public ushort Status;
        public string UserName;
        public string Password;
        public int ColorMode;           // 0: the mode the client asks for
        public bool SendsUncompressed;  // updates carry the whole frame as it is
        public readonly List<string> Touches = new List<string>();
        public byte[] LastFrame { get; private set; }

        protected override void Serve(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            {
                var reader = new BinaryReader(stream);
                var writer = new BinaryWriter(new BufferedStream(stream));
                try
                {
                    Session(reader, writer);
                }
                catch (IOException) { }
            }
        }

        void Session(BinaryReader reader, BinaryWriter writer)
        {
            // hello: ID, constant, client version, 8 reserved bytes
            if (reader.ReadUInt16() != 1 || reader.ReadUInt32() != 0x6E4F95A7)
                return;
            ushort clientVersion = reader.ReadUInt16();
            reader.ReadUInt64();
            bool loginRequired = UserName != null;
            writer.Write((ushort)0x0101);
            writer.Write(ServerVersion);
            writer.Write(Status);
            writer.Write((ushort)(loginRequired ? 1 : 0));
            writer.Write(0UL);          // no key: the client sends its user name and password
            writer.Flush();
            Console.WriteLine("Panel: hello from a version {0} client, answered status {1}", clientVersion, Status);
            if (Status != 0 || ServerVersion > clientVersion)
                return;

            if (loginRequired)
            {
                if (reader.ReadUInt16() != 2)
                    return;
                string user = Encoding.Unicode.GetString(reader.ReadBytes(reader.ReadUInt16() * 2));
                string password = Encoding.Unicode.GetString(reader.ReadBytes(reader.ReadUInt16() * 2));
                bool valid = user == UserName && password == Password;
                writer.Write((ushort)0x0102);
                writer.Write((ushort)(valid ? 0 : 1));
                writer.Flush();
                Console.WriteLine("Panel: login of {0} {1}", user, valid ? "accepted" : "refused");
                if (!valid)
                    return;
            }

            // configuration: the screen takes the preferred size (versions below 4 send none)
            if (reader.ReadUInt16() != 3)
                return;
            int width = 640, height = 480, mode = 3;
            if (ServerVersion >= 4)
            {
                int preferredWidth = reader.ReadUInt16();
                int preferredHeight = reader.ReadUInt16();
                mode = reader.ReadUInt16();
                if (preferredWidth > 0 && preferredHeight > 0)
                {
                    width = preferredWidth;
                    height = preferredHeight;
                }
            }
            if (ColorMode != 0)
                mode = ColorMode;
            else if (mode < 1 || mode > 3)
                mode = 3;
            writer.Write((ushort)0x0103);
            writer.Write((ushort)width);
            writer.Write((ushort)height);
            writer.Write((ushort)mode);
            writer.Flush();
            Console.WriteLine("Panel: screen {0} x {1}, colour mode {2}", width, height, mode);

            int bytesPerPixel = mode == 1 ? 1 : mode == 2 ? 2 : 3;
            byte[] previous = null;
            for (int frameNumber = 0; ; )
            {
                ushort request = reader.ReadUInt16();
                if (request == 6)
                {
                    reader.ReadUInt16();
                    bool pressed = reader.ReadUInt16() == 1;
                    int x = reader.ReadUInt16(), y = reader.ReadUInt16();
                    lock (frameLock)
                    {
                        Touches.Add((pressed ? "press " : "release ") + x + "," + y);
                        if (pressed)
                            marks.Add(new[] { x, y });
                    }
                    Console.WriteLine("Panel: touch {0} at {1},{2}", pressed ? "press" : "release", x, y);
                    continue;
                }
                if (request != 4 && request != 5)
                    return;

                Thread.Sleep(FrameIntervalMS);
                byte[] frame = Render(width, height, bytesPerPixel, frameNumber++);
                lock (frameLock)
                {
                    LastFrame = frame;
                }
                if (request == 4)
                {
                    writer.Write((ushort)0x0104);
                    writer.Write(frame);
                }
                else
                {
                    byte[] section = SendsUncompressed ? frame : Compress(frame, previous, width, bytesPerPixel);
                    writer.Write((ushort)261);
                    writer.Write((ushort)1);
                    writer.Write(SendsUncompressed ? 1U : 2U);  // uncompressed or compressed image section
                    writer.Write((uint)section.Length);
                    writer.Write(section);
                }
                writer.Flush();
                previous = frame;
            }
        }

        // Colour bands, a bar that moves down one line a frame, and a square at each touch.
        byte[] Render(int width, int height, int bytesPerPixel, int frameNumber)
        {
            byte[] frame = new byte[width * height * bytesPerPixel];
            int bar = frameNumber % height;
            List<int[]> touched;
            lock (frameLock)
            {
                touched = new List<int[]>(marks);
            }
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int r = (y / 16) * 37 % 256, g = (x / 64) * 53 % 256, b = 96;
                    if (y >= bar && y < bar + 4)
                        r = g = b = 255 - (x % 8);
                    foreach (int[] mark in touched)
                    {
                        if (Math.Abs(x - mark[0]) <= 3 && Math.Abs(y - mark[1]) <= 3)
                            r = g = b = 255;
                    }
                    Pixel(frame, (y * width + x) * bytesPerPixel, bytesPerPixel, r, g, b);
                }
            }
            return frame;
        }

        // 8-bit grey, RGB565 as a little-endian ushort, RGB888 as R, G, B.
        static void Pixel(byte[] frame, int offset, int bytesPerPixel, int r, int g, int b)
        {
            if (bytesPerPixel == 1)
            {
                frame[offset] = (byte)((r * 30 + g * 59 + b * 11) / 100);
            }
            else if (bytesPerPixel == 2)
            {
                int value = ((r >> 3) << 11) | ((g >> 2) << 5) | (b >> 3);
                frame[offset] = (byte)value;
                frame[offset + 1] = (byte)(value >> 8);
            }
            else
            {
                frame[offset] = (byte)r;
                frame[offset + 1] = (byte)g;
                frame[offset + 2] = (byte)b;
            }
        }

        // Codes are ushorts: pixel count << 2 | kind (0 raw pixels that follow, 1 repeat the last
        // pixel, 2 copy from the line above, 3 keep the previous image); 0 ends the section.
        static byte[] Compress(byte[] frame, byte[] previous, int width, int bytesPerPixel)
        {
            var output = new MemoryStream();
            var writer = new BinaryWriter(output);
            int pixels = frame.Length / bytesPerPixel;
            int rawStart = 0, at = 0;
            while (at < pixels)
            {
                int kind = 0, run = 0;
                int image = previous == null ? 0 : RunLength(frame, previous, at, at, pixels, bytesPerPixel);
                int line = at < width ? 0 : RunLength(frame, frame, at - width, at, pixels, bytesPerPixel);
                int repeat = at == 0 ? 0 : RunLength(frame, frame, at - 1, at, pixels, bytesPerPixel);
                if (image >= 2) { kind = 3; run = image; }
                if (line > run && line >= 2) { kind = 2; run = line; }
                if (repeat > run && repeat >= 2) { kind = 1; run = repeat; }
                if (kind == 0)
                {
                    at++;
                    if (at - rawStart == MaxRun)
                        rawStart = WriteRaw(writer, frame, rawStart, at, bytesPerPixel);
                    continue;
                }
                rawStart = WriteRaw(writer, frame, rawStart, at, bytesPerPixel);
                writer.Write((ushort)(run << 2 | kind));
                at += run;
                rawStart = at;
            }
            WriteRaw(writer, frame, rawStart, at, bytesPerPixel);
            writer.Write((ushort)0);
            writer.Flush();
            return output.ToArray();
        }

        static int WriteRaw(BinaryWriter writer, byte[] frame, int from, int to, int bytesPerPixel)
        {
            if (to > from)
            {
                writer.Write((ushort)((to - from) << 2));
                writer.Write(frame, from * bytesPerPixel, (to - from) * bytesPerPixel);
            }
            return to;
        }

        static int RunLength(byte[] frame, byte[] source, int sourcePixel, int at, int pixels, int bytesPerPixel)
        {
            int run = 0;
            while (at + run < pixels && run < MaxRun)
            {
                for (int i = 0; i < bytesPerPixel; i++)
                {
                    if (frame[(at + run) * bytesPerPixel + i] != source[(sourcePixel + run) * bytesPerPixel + i])
                        return run;
                }
                run++;
            }
            return run;
        }
    }
}
