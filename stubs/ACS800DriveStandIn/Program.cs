// Stand-in for the drive (a device that can't be had here), on 127.0.0.1 only.
// Usage: ACS800DriveStandIn --panel-port N [--user U --password P] [--color 1|2|3]
//        [--version V] [--status S]
using System;
using System.Threading;

namespace ACS800DriveStandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var panel = new PanelServer();
            int panelPort = -1;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                string value = args[i + 1];
                switch (args[i])
                {
                    case "--panel-port": panelPort = int.Parse(value); break;
                    case "--user": panel.UserName = value; break;
                    case "--password": panel.Password = value; break;
                    case "--color": panel.ColorMode = int.Parse(value); break;
                    case "--version": panel.ServerVersion = ushort.Parse(value); break;
                    case "--status": panel.Status = ushort.Parse(value); break;
                    default: Console.Error.WriteLine("Unknown option " + args[i]); return;
                }
            }
            if (panelPort < 0)
            {
                Console.Error.WriteLine("Usage: ACS800DriveStandIn --panel-port N [--user U --password P] [--color 1|2|3] [--version V] [--status S]");
                return;
            }
            Console.WriteLine("Panel listening on 127.0.0.1:{0}", panel.Start(panelPort));
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
