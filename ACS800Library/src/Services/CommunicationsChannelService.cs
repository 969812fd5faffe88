using ACS800Library.Models;
using System.Collections.Generic;
using System.Linq;

namespace ACS800Library.Services
{
    /// <summary>
    /// Keeps one context for the service's lifetime, and each change method saves through that same
    /// context.
    /// </summary>
    public class CommunicationsChannelService
    {
        private ACS800DBContext ctx;

        /// <summary>
        /// Intializes the CommunicationsChannelService.
        /// </summary>
        public CommunicationsChannelService()
        {
            ctx = new ACS800DBContext();
        }

        /// <summary>
        /// Gets all communication channels.
        /// </summary>
        /// <returns>Returns the list of all communication channels.</returns>
        public List<CommunicationChannel> GetAllCommunicationChannels()
        {
            // The default channel comes first, because descending order puts true before false;
            // the rest follow by name.
            return ctx
                .CommunicationChannels
                .OrderByDescending(d => d.IsDefault)
                .ThenBy(d => d.Name).ToList();
        }

        /// <summary>
        /// Gets the communication channel by its ID
        /// </summary>
        /// <param name="channelID">Communication channel id.</param>
        /// <returns>Returns a communication channel object, 
        ///          or null if not found.</returns>
        public CommunicationChannel GetCommunicationChannel(int channelID)
        {
            return ctx.CommunicationChannels
                .FirstOrDefault(d => d.ChannelID == channelID);
        }

        /// <summary>
        /// Sets a communication channel to be the default one.
        /// </summary>
        /// <param name="channelID">Communication device ID.</param>
        /// <returns>Returns true if the record is saved.</returns>
        public bool SetDefaultCommunicationChannel(int channelID)
        {
            // A channel that does not exist changes nothing and gives false. Otherwise every
            // current default is cleared, so after saving only the requested channel carries the flag.
            CommunicationChannel channelToUpdate = ctx.CommunicationChannels
                                                      .FirstOrDefault(d => d.ChannelID == channelID);

            if (channelToUpdate == null)
            {
                return false;
            }

            foreach (CommunicationChannel channel in ctx.CommunicationChannels
                                                        .Where(d => d.IsDefault == true))
            {
                channel.IsDefault = false;
            }

            channelToUpdate.IsDefault = true;

            // The cleared flags and the new flag are saved together. If the channel was already
            // the only default, nothing changes and the method returns false.
            return ctx.SaveChanges() > 0;
        }

        /// <summary>
        /// Gets the current default communication channel in use.
        /// </summary>
        /// <returns>Returns the default communication channel in use.</returns>
        public CommunicationChannel GetCurrentCommunicationChannel()
        {
            CommunicationChannel channel = ctx.CommunicationChannels
                                              .FirstOrDefault(d => d.IsDefault);

            // When no default is stored, channel 1 is made the default and then returned.
            if (channel == null)
            {
                SetDefaultCommunicationChannel(1);

                channel = ctx.CommunicationChannels.FirstOrDefault(d => d.ChannelID == 1);
            }

            return channel;
        }

        /// <summary>
        /// Adds a new communication channel
        /// </summary>
        /// <param name="name">Name of the channel.</param>
        /// <param name="fullPath">IPAddress of the channel.</param>
        /// <returns>Returns true if the record is saved.</returns>
        public bool AddCommunicationChannel(string name, string fullPath)
        {
            // A FullPath already in use is rejected, so each address is stored once.
            if (ctx.CommunicationChannels.FirstOrDefault(d => d.FullPath == fullPath) != null)
            {
                return false;
            }

            // The new ID is the current maximum plus one; for example, 7 when the highest existing
            // ID is 6, and 1 when the table is empty.
            int maxChannelID = ctx.Database.SqlQuery<int?>("SELECT MAX(ChannelID) FROM tbl_CommunicationChannels").FirstOrDefault() ?? 0;

            CommunicationChannel channel = new CommunicationChannel();

            channel.ChannelID = maxChannelID + 1;
            channel.FullPath = fullPath;
            channel.Name = name;
            // New channels get fixed settings: Modbus TCP on port 502, slave address 1, and not
            // the default.
            channel.PortNumber = 502;
            channel.SlaveAddress = 1;
            channel.IsDefault = false;
            channel.ChannelType = "ModbusTCP";

            ctx.CommunicationChannels.Add(channel);
            return ctx.SaveChanges() > 0;
        }

        /// <summary>
        /// Deletes a communication channel and has associated measurements cascade 
        /// deleted.
        /// </summary>
        /// <param name="channelId">Channel ID of communication channel to delete.</param>
        /// <returns>Returns true if the record is deleted, 
        /// and false if not found.</returns>
        public bool DeleteCommunicationChannel(int channelId)
        {
            CommunicationChannel channel = ctx.CommunicationChannels
                                        .FirstOrDefault(d => d.ChannelID == channelId);

            if (channel == null)
            {
                return false;
            }

            ctx.CommunicationChannels.Remove(channel);
            return ctx.SaveChanges() > 0;
        }
    }
}
