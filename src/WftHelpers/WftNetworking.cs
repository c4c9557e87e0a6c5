using System;
using System.Buffers.Binary;
using System.IO;

namespace wft_helpers
{
    // One message on the wire: its length as four bytes in network order, then its bytes.
    public static class WftNetworking
    {
        public static void SendWireMessage(Stream stream, byte[] message)
        {
            byte[] length = new byte[4];
            BinaryPrimitives.WriteInt32BigEndian(length, message.Length);
            stream.Write(length, 0, length.Length);
            stream.Write(message, 0, message.Length);
            stream.Flush();
        }

        public static byte[] RecvWireMessage(Stream stream)
        {
            byte[] length = new byte[4];
            stream.ReadExactly(length, 0, length.Length);
            byte[] message = new byte[BinaryPrimitives.ReadInt32BigEndian(length)];
            stream.ReadExactly(message, 0, message.Length);
            return message;
        }
    }
}
