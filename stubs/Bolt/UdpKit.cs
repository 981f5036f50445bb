// Stand-in for UdpKit: the session, end point, packet and map types the game's network code passes around; nothing travels.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace UdpKit
{
    public enum UdpConnectionDisconnectReason
    {
        Unknown,
        Timeout,
        Error,
        Disconnected
    }

    public enum UdpSessionFillMode
    {
        Fill,
        Start,
        Random
    }

    public class UdpSession
    {
        public Guid Id { get; } = Guid.NewGuid();
        public string HostName { get; internal set; }
        public int ConnectionsCurrent { get; internal set; }
    }

    public class UdpSessionFilter
    {
        private readonly Dictionary<string, object> filter = new Dictionary<string, object>();

        public UdpSessionFillMode FillMode { get; set; }

        public object this[string key]
        {
            get { return filter.TryGetValue(key, out object value) ? value : null; }
            set { filter[key] = value; }
        }
    }

    public struct UdpEndPoint
    {
        public uint Address;
    }

    public class Map<K, V> : IEnumerable<KeyValuePair<K, V>>
    {
        private readonly Dictionary<K, V> items = new Dictionary<K, V>();

        public int Count
        {
            get { return items.Count; }
        }

        public IEnumerator<KeyValuePair<K, V>> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// A byte buffer: writes append at the end, reads consume from the start in the same order.
    /// </summary>
    public class UdpPacket
    {
        private readonly List<byte> buffer = new List<byte>();
        private int readPosition;

        public bool CanRead(int bits)
        {
            return (buffer.Count - readPosition) * 8 >= bits;
        }

        public void WriteInt(int value) { buffer.AddRange(BitConverter.GetBytes(value)); }
        public int ReadInt() { return BitConverter.ToInt32(Take(4), 0); }
        /// <summary>
        /// A bool takes a whole byte here, where UdpKit packs it into one bit, so CanRead counts
        /// eight bits for each bool written.
        /// </summary>
        public void WriteBool(bool value) { buffer.Add(value ? (byte)1 : (byte)0); }
        public bool ReadBool() { return Take(1)[0] != 0; }
        public void WriteFloat(float value) { buffer.AddRange(BitConverter.GetBytes(value)); }
        public float ReadFloat() { return BitConverter.ToSingle(Take(4), 0); }
        public void WriteGuid(Guid value) { buffer.AddRange(value.ToByteArray()); }
        public Guid ReadGuid() { return new Guid(Take(16)); }
        public void WriteByteArray(byte[] array) { buffer.AddRange(array); }
        public void ReadByteArray(byte[] array) { Take(array.Length).CopyTo(array, 0); }

        public void WriteString(string value)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(value ?? "");
            WriteInt(bytes.Length);
            buffer.AddRange(bytes);
        }

        public string ReadString()
        {
            return Encoding.UTF8.GetString(Take(ReadInt()));
        }

        private byte[] Take(int count)
        {
            byte[] bytes = buffer.GetRange(readPosition, count).ToArray();
            readPosition += count;
            return bytes;
        }
    }
}
