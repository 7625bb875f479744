// Stand-in for the camera and neuron boards that the FTDI and Cypress USB drivers talk to: a
// board is a device and cannot be had here. It keeps what is written to it and answers reads
// with it, and does no recognition of its own.
using System;
using System.Collections.Generic;

namespace StandIn
{
    public class Board
    {
        private readonly Dictionary<long, byte> _memory = new Dictionary<long, byte>();
        private readonly Queue<byte> _reply = new Queue<byte>();
        private readonly byte[] _header = new byte[8];
        private int _headerCount;
        private long _writeByte;
        private long _writeLeft;

        /// <summary>
        /// One board per attached device: the environment variable STANDIN_BOARDS gives the count,
        /// none when it is unset. A driver keeps its boards in Made, so a device is the same board
        /// at every enumeration.
        /// </summary>
        public static List<Board> Attached(List<Board> Made)
        {
            int count;
            int.TryParse(Environment.GetEnvironmentVariable("STANDIN_BOARDS"), out count);
            while (Made.Count < count)
            {
                Made.Add(new Board());
            }
            return Made.GetRange(0, Math.Max(count, 0));
        }

        /// <summary>
        /// Takes requests: an 8-byte header (device, a 32-bit word address whose top bit marks a
        /// write, a 24-bit length in 16-bit words), and after a write header the data bytes. Header
        /// and data may come in one transfer or several.
        /// </summary>
        public void Receive(byte[] Data, int Count)
        {
            for (int i = 0; i < Count; i++)
            {
                if (_writeLeft > 0)
                {
                    _memory[_writeByte++] = Data[i];
                    _writeLeft--;
                    continue;
                }
                _header[_headerCount++] = Data[i];
                if (_headerCount < 8)
                {
                    continue;
                }
                _headerCount = 0;
                long address = ((_header[1] & 0x7F) << 24) | (_header[2] << 16) | (_header[3] << 8) | _header[4];
                long bytes = ((_header[5] << 16) | (_header[6] << 8) | _header[7]) * 2L;
                if ((_header[1] & 0x80) != 0)
                {
                    _writeByte = address * 2;
                    _writeLeft = bytes;
                }
                else
                {
                    for (long n = 0; n < bytes; n++)
                    {
                        byte value;
                        _memory.TryGetValue(address * 2 + n, out value);
                        _reply.Enqueue(value);
                    }
                }
            }
        }

        /// <summary>Hands out up to Count queued reply bytes and returns how many it gave.</summary>
        public int Send(byte[] Buffer, int Count)
        {
            int n = 0;
            while (n < Count && n < Buffer.Length && _reply.Count > 0)
            {
                Buffer[n++] = _reply.Dequeue();
            }
            return n;
        }
    }
}
