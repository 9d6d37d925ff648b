/*
 * Declares one hook that can change or replace an outgoing message dictionary, since it is passed
 * by ref.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Quameren.FayeClient
{
    public interface IFayeExtension
    {
        void AddOutgoingExtension(ref Dictionary<string, object> message);
    }
}
