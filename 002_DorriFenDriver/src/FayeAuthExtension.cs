/*
 * Adds the stored token and a "driver" client tag under "ext" on outgoing Faye subscribe messages,
 * and leaves other messages unchanged.
 */
using System.Collections.Generic;
using Quameren.FayeClient;

namespace DorriFen.Driver
{
    public class FayeAuthExtension : IFayeExtension
    {
        public void AddOutgoingExtension(ref Dictionary<string, object> message)
        {
            // The dictionary indexer throws if the message has no "channel" key.
            if (message["channel"].ToString() == BayeuxConstants.ChannelSubscribe)
            {
                Dictionary<string, object> ext = new Dictionary<string, object>();
                ext["token"] = DataClass.GetInstance.token;
                ext["client"] = "driver";

                message["ext"] = ext;
            }
        }
    }
}
