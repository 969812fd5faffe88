// Part of the drive stand-in: a TCP server on 127.0.0.1 that serves each client on its own thread.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace ACS800DriveStandIn
{
    public abstract class LoopbackServer
    {
        TcpListener listener;

        // Port 0 takes a free port; the port listened on is returned.
        public int Start(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(AcceptLoop) { IsBackground = true }.Start();
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        public void Stop() => listener.Stop();

        void AcceptLoop()
        {
            try
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException) { }
            catch (InvalidOperationException) { }    // stopped, also before the first accept
        }

        protected abstract void Serve(TcpClient client);
    }
}
