// Stands in for Microsoft SQL Server on machines without one: answers System.Data.SqlClient over TDS 7.4
// on 127.0.0.1 and hands each SQL batch to TSqlSession, which runs it on SQLite.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace SqlServerStandIn
{
    public sealed class StandInServer : IDisposable
    {
        private readonly TcpListener listener;
        private readonly TSqlEngine engine;
        private readonly List<TcpClient> clients = new List<TcpClient>();

        public StandInServer(int port, string schemaScript, string databaseFile)
        {
            engine = new TSqlEngine(File.ReadAllText(schemaScript), databaseFile);
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
        }

        public void Start()
        {
            listener.Start();
            Task.Run(AcceptLoop);
        }

        private async Task AcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await listener.AcceptTcpClientAsync();
                }
                catch (Exception)
                {
                    return;
                }
                lock (clients)
                {
                    clients.Add(client);
                }
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        public void Dispose()
        {
            listener.Stop();
            lock (clients)
            {
                clients.ForEach(c => c.Close());
                clients.Clear();
            }
        }

        private void Serve(TcpClient client)
        {
            try
            {
                using (client)
                using (NetworkStream stream = client.GetStream())
                using (TSqlSession session = engine.OpenSession())
                {
                    int packetSize = 4096;
                    byte[] payload;
                    byte type;
                    while ((payload = ReadMessage(stream, out type)) != null)
                    {
                        var reply = new TdsWriter();
                        switch (type)
                        {
                            case 0x12:
                                reply.Bytes(0x00, 0x00, 0x10, 0x00, 0x06, 0x01, 0x00, 0x16, 0x00, 0x01, 0x04, 0x00, 0x17, 0x00, 0x01, 0xFF);
                                reply.Bytes(0x0F, 0x00, 0x07, 0xD0, 0x00, 0x00, 0x02, 0x00);
                                break;
                            case 0x10:
                                packetSize = Math.Min(Math.Max(BitConverter.ToInt32(payload, 8), 512), 32767);
                                reply.EnvChange(4, packetSize.ToString(CultureInfo.InvariantCulture), "4096");
                                reply.LoginAck();
                                reply.Done(0, 0, 0);
                                break;
                            case 0x01:
                                int headers = BitConverter.ToInt32(payload, 0);
                                session.Execute(Encoding.Unicode.GetString(payload, headers, payload.Length - headers), reply);
                                break;
                            case 0x06:
                                reply.Done(0x20, 0, 0);
                                break;
                            default:
                                return;
                        }
                        Send(stream, reply.ToArray(), packetSize);
                    }
                }
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            finally
            {
                lock (clients)
                {
                    clients.Remove(client);
                }
            }
        }

        private static byte[] ReadMessage(Stream stream, out byte type)
        {
            var message = new MemoryStream();
            var header = new byte[8];
            type = 0;
            while (true)
            {
                if (!ReadExactly(stream, header))
                {
                    return null;
                }
                type = header[0];
                var body = new byte[((header[2] << 8) | header[3]) - 8];
                if (!ReadExactly(stream, body))
                {
                    return null;
                }
                message.Write(body, 0, body.Length);
                if ((header[1] & 0x01) != 0)
                {
                    return message.ToArray();
                }
            }
        }

        private static bool ReadExactly(Stream stream, byte[] buffer)
        {
            for (int read = 0, n; read < buffer.Length; read += n)
            {
                if ((n = stream.Read(buffer, read, buffer.Length - read)) == 0)
                {
                    return false;
                }
            }
            return true;
        }

        private static void Send(Stream stream, byte[] data, int packetSize)
        {
            int chunk = packetSize - 8, packetId = 1, offset = 0;
            do
            {
                int length = Math.Min(chunk, data.Length - offset);
                bool last = offset + length == data.Length;
                var packet = new byte[length + 8];
                packet[0] = 0x04;
                packet[1] = (byte)(last ? 0x01 : 0x00);
                packet[2] = (byte)((length + 8) >> 8);
                packet[3] = (byte)(length + 8);
                packet[6] = (byte)(packetId++ % 256);
                Buffer.BlockCopy(data, offset, packet, 8, length);
                stream.Write(packet, 0, packet.Length);
                offset += length;
            }
            while (offset < data.Length);
            stream.Flush();
        }
    }

    public enum TdsType
    {
        Int,
        BigInt,
        Bit,
        DateTime,
        NVarCharMax
    }

    public sealed class TdsWriter
    {
        private const string ServerName = "SqlServerStandIn";
        private static readonly DateTime Epoch = new DateTime(1900, 1, 1);
        private readonly MemoryStream buffer = new MemoryStream();
        private readonly BinaryWriter writer;
        private readonly List<long> donePositions = new List<long>();

        public TdsWriter()
        {
            writer = new BinaryWriter(buffer, Encoding.Unicode);
        }

        public void Bytes(params byte[] bytes)
        {
            writer.Write(bytes);
        }

        private void BVarChar(string text)
        {
            writer.Write((byte)text.Length);
            writer.Write(Encoding.Unicode.GetBytes(text));
        }

        public void EnvChange(byte kind, string newValue, string oldValue)
        {
            writer.Write((byte)0xE3);
            writer.Write((ushort)(3 + 2 * (newValue.Length + oldValue.Length)));
            writer.Write(kind);
            BVarChar(newValue);
            BVarChar(oldValue);
        }

        public void LoginAck()
        {
            writer.Write((byte)0xAD);
            writer.Write((ushort)(1 + 4 + 1 + 2 * ServerName.Length + 4));
            Bytes(0x01, 0x74, 0x00, 0x00, 0x04);
            BVarChar(ServerName);
            Bytes(0x0F, 0x00, 0x07, 0xD0);
        }

        public void Done(ushort status, ushort command, long rowCount)
        {
            writer.Write((byte)0xFD);
            donePositions.Add(buffer.Position);
            writer.Write(status);
            writer.Write(command);
            writer.Write(rowCount);
        }

        public void Error(string message)
        {
            writer.Write((byte)0xAA);
            writer.Write((ushort)(4 + 1 + 1 + 2 + 2 * message.Length + 1 + 2 * ServerName.Length + 1 + 4));
            writer.Write(50000);
            Bytes(0x01, 16);
            writer.Write((ushort)message.Length);
            writer.Write(Encoding.Unicode.GetBytes(message));
            BVarChar(ServerName);
            Bytes(0x00);
            writer.Write(1);
            Done(0x02, 0, 0);
        }

        public void ColumnMetadata(IList<string> names, IList<TdsType> types)
        {
            writer.Write((byte)0x81);
            writer.Write((ushort)names.Count);
            for (int i = 0; i < names.Count; i++)
            {
                writer.Write(0);
                writer.Write((ushort)0x0009);
                switch (types[i])
                {
                    case TdsType.Int: Bytes(0x26, 0x04); break;
                    case TdsType.BigInt: Bytes(0x26, 0x08); break;
                    case TdsType.Bit: Bytes(0x68, 0x01); break;
                    case TdsType.DateTime: Bytes(0x6F, 0x08); break;
                    default: Bytes(0xE7, 0xFF, 0xFF, 0x09, 0x04, 0xD0, 0x00, 0x34); break;
                }
                BVarChar(names[i]);
            }
        }

        public void Row(IList<object> values, IList<TdsType> types)
        {
            writer.Write((byte)0xD1);
            for (int i = 0; i < values.Count; i++)
            {
                object value = values[i];
                DateTime date;
                if (types[i] == TdsType.NVarCharMax)
                {
                    if (value == null || value == DBNull.Value)
                    {
                        writer.Write(ulong.MaxValue);
                        continue;
                    }
                    byte[] text = Encoding.Unicode.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture));
                    writer.Write((ulong)text.Length);
                    if (text.Length > 0)
                    {
                        writer.Write(text.Length);
                        writer.Write(text);
                    }
                    writer.Write(0);
                }
                else if (value == null || value == DBNull.Value)
                {
                    writer.Write((byte)0);
                }
                else if (types[i] == TdsType.Int)
                {
                    writer.Write((byte)4);
                    writer.Write(Convert.ToInt32(value, CultureInfo.InvariantCulture));
                }
                else if (types[i] == TdsType.BigInt)
                {
                    writer.Write((byte)8);
                    writer.Write(Convert.ToInt64(value, CultureInfo.InvariantCulture));
                }
                else if (types[i] == TdsType.Bit)
                {
                    Bytes(1, (byte)(Convert.ToInt64(value, CultureInfo.InvariantCulture) != 0 ? 1 : 0));
                }
                else if (TSqlEngine.TryParseDate(Convert.ToString(value, CultureInfo.InvariantCulture), out date))
                {
                    writer.Write((byte)8);
                    writer.Write((date.Date - Epoch).Days);
                    writer.Write((uint)Math.Round(date.TimeOfDay.TotalMilliseconds * 0.3));
                }
                else
                {
                    writer.Write((byte)0);
                }
            }
        }

        public byte[] ToArray()
        {
            writer.Flush();
            byte[] data = buffer.ToArray();
            for (int i = 0; i < donePositions.Count - 1; i++)
            {
                data[donePositions[i]] |= 0x01;
            }
            return data;
        }
    }
}
