using System;
using System.IO;
using System.Text.Json;

namespace wft_helpers
{
    // Writes a message as JSON naming its class; reads back only the message classes that WftMessage lists.
    public class WftFormatter
    {
        public void Serialize(Stream stream, WftMessage message)
        {
            // Typed as WftMessage, so the JSON starts with the $type name listed in WftMessages.
            JsonSerializer.Serialize(stream, message);
        }

        public WftMessage Deserialize(Stream stream)
        {
            return JsonSerializer.Deserialize<WftMessage>(stream);
        }
    }
}
