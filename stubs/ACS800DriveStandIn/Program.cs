// Stand-in for the drive (a device that can't be had here), on 127.0.0.1 only: its operator
// panel's remote-viewer side and its Modbus TCP side, each on the port given.
// Usage: ACS800DriveStandIn [--panel-port N] [--user U --password P] [--color 1|2|3]
//        [--version V] [--status S] [--modbus-port M] [--device-code 0|1|2] [--slave A]
using System;
using System.Threading;

namespace ACS800DriveStandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var panel = new PanelServer();
            int panelPort = -1, modbusPort = -1;
            ushort deviceCode = 1;
            byte slave = 1;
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
                    case "--modbus-port": modbusPort = int.Parse(value); break;
                    case "--device-code": deviceCode = ushort.Parse(value); break;
                    case "--slave": slave = byte.Parse(value); break;
                    default: Console.Error.WriteLine("Unknown option " + args[i]); return;
                }
            }
            if (panelPort < 0 && modbusPort < 0)
            {
                Console.Error.WriteLine("Usage: ACS800DriveStandIn [--panel-port N] [--user U --password P] [--color 1|2|3] [--version V] [--status S] [--modbus-port M] [--device-code 0|1|2] [--slave A]");
                return;
            }
            if (panelPort >= 0)
            {
                Console.WriteLine("Panel listening on 127.0.0.1:{0}", panel.Start(panelPort));
            }
            if (modbusPort >= 0)
            {
                var modbus = new ModbusServer(deviceCode) { SlaveAddress = slave };
                Console.WriteLine("Modbus listening on 127.0.0.1:{0}, slave {1}, device code {2}", modbus.Start(modbusPort), slave, deviceCode);
                for (int seconds = 1; ; seconds++)
                {
                    Thread.Sleep(1000);
                    modbus.Tick(seconds);
                }
            }
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
