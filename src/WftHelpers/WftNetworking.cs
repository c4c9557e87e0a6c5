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
            // Flushed so the whole frame goes out before a reply is awaited.
            stream.Flush();
        }

        public static byte[] RecvWireMessage(Stream stream)
        {
            byte[] length = new byte[4];
            // EndOfStreamException, an IOException, if the peer closes before a full header
            // arrives.
            stream.ReadExactly(length, 0, length.Length);
            int size = BinaryPrimitives.ReadInt32BigEndian(length);
            if (size < 0)
            {
                throw new InvalidDataException("negative message length " + size);
            }
            // grow the buffer as the bytes arrive, not to the announced length up front
            byte[] message = new byte[Math.Min(size, 65536)];
            stream.ReadExactly(message, 0, message.Length);
            while (message.Length < size)
            {
                int read = message.Length;
                // Long math keeps doubling past 2^30 from overflowing; a size of 200000 reads
                // 65536, then 131072, then 200000.
                Array.Resize(ref message, (int)Math.Min(size, 2L * read));
                stream.ReadExactly(message, read, message.Length - read);
            }
            return message;
        }
    }
}
