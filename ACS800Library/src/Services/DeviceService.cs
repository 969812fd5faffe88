/*
 * Looks up a device by specification ID through a database context created once per service
 * instance, returning the first matching record or null when none matches.
 */
using System.Linq;
using ACS800Library.Models;

namespace ACS800Library.Services
{
    public class DeviceService
    {
        private ACS800DBContext ctx;
        public DeviceService()
        {
            ctx = new ACS800DBContext();
        }

        public Device GetDeviceBySpecificationID(int deviceSpecificationID)
        {
            return ctx.Devices.FirstOrDefault(d => d.DeviceSpecificationID == deviceSpecificationID);
        }
    }
}
