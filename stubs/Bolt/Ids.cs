// Stand-in for Bolt: prefab and network ids and the token interface.
using UdpKit;

namespace Bolt
{
    public struct PrefabId
    {
        public readonly int Value;

        public PrefabId(int value)
        {
            Value = value;
        }
    }

    public struct NetworkId
    {
        public readonly ulong PackedValue;

        public NetworkId(ulong packedValue)
        {
            PackedValue = packedValue;
        }

        public static bool operator ==(NetworkId a, NetworkId b)
        {
            return a.PackedValue == b.PackedValue;
        }

        public static bool operator !=(NetworkId a, NetworkId b)
        {
            return a.PackedValue != b.PackedValue;
        }

        public override bool Equals(object obj)
        {
            return obj is NetworkId other && other.PackedValue == PackedValue;
        }

        public override int GetHashCode()
        {
            return PackedValue.GetHashCode();
        }

        public override string ToString()
        {
            return "[NetworkId " + PackedValue + "]";
        }
    }

    public interface IProtocolToken
    {
        void Write(UdpPacket packet);
        void Read(UdpPacket packet);
    }

    public delegate void AddCallback(System.Action callback);
}
