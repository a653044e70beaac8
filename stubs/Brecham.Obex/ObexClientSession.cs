// Stands in for the Brecham.Obex client library, which NuGet does not serve: an OBEX CONNECT over the given stream.
using System;
using System.IO;

namespace Brecham.Obex
{
    public class ObexClientSession : IDisposable
    {
        private const byte OpConnect = 0x80, OpDisconnect = 0x81, HeaderTarget = 0x46, ResponseSuccess = 0xA0;
        private readonly Stream stream;
        private readonly int maxPacketSize;
        private bool connected;

        public ObexClientSession(Stream stream, int maxPacketSize)
        {
            this.stream = stream;
            this.maxPacketSize = maxPacketSize;
        }

        public void Connect(byte[] target)
        {
            int length = 7 + 3 + target.Length;
            var packet = new byte[length];
            packet[0] = OpConnect;
            packet[1] = (byte)(length >> 8);
            packet[2] = (byte)length;
            packet[3] = 0x10;
            packet[4] = 0x00;
            packet[5] = (byte)(maxPacketSize >> 8);
            packet[6] = (byte)maxPacketSize;
            packet[7] = HeaderTarget;
            packet[8] = (byte)((3 + target.Length) >> 8);
            packet[9] = (byte)(3 + target.Length);
            Array.Copy(target, 0, packet, 10, target.Length);
            stream.Write(packet, 0, packet.Length);
            stream.Flush();

            byte[] head = ReadExactly(3);
            ReadExactly(((head[1] << 8) | head[2]) - 3);
            if (head[0] != ResponseSuccess)
            {
                throw new IOException("OBEX CONNECT refused with response code 0x" + head[0].ToString("X2") + ".");
            }
            connected = true;
        }

        private byte[] ReadExactly(int count)
        {
            var buffer = new byte[Math.Max(count, 0)];
            for (int read = 0; read < buffer.Length;)
            {
                int n = stream.Read(buffer, read, buffer.Length - read);
                if (n == 0)
                {
                    throw new IOException("The OBEX connection was closed by the device.");
                }
                read += n;
            }
            return buffer;
        }

        public void Dispose()
        {
            if (connected)
            {
                connected = false;
                try
                {
                    stream.Write(new byte[] { OpDisconnect, 0x00, 0x03 }, 0, 3);
                    ReadExactly(3);
                }
                catch (IOException)
                {
                }
            }
        }
    }

    public static class ObexConstant
    {
        public static class Target
        {
            public static readonly byte[] FolderBrowsing = {
                0xF9, 0xEC, 0x7B, 0xC4, 0x95, 0x3C, 0x11, 0xD2, 0x98, 0x4E, 0x52, 0x54, 0x00, 0xDC, 0x9E, 0x09
            };
        }
    }
}
