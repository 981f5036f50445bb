/// <summary>
/// Custom protocol tokens are classes that define a set of data
/// that can be attached to Bolt's internal messages used for 
/// connecting, loading, starting game and disconnecting. They can
/// be used to attach custom data to those messages, such as player
/// name, selected character etc.
///
/// This file contains all the custom token types used in Tanks. 
/// 
/// Implement your custom tokens here. Do not forget to make them 
/// Serializable, otherwise they will not be usable as protocol tokens.
/// </summary>

using System;
using Bolt;
using UdpKit;
using UnityEngine;

/// <summary>
/// Each token's Read must consume fields in the same order and with the same types that Write
/// produced them. Otherwise every field after the mismatch is misread.
/// </summary>
public class ProtocolTokens : MonoBehaviour
{
    /// <summary>
    /// ServerInfo is the custom token attached to games list entries and is used 
    /// to send information from server to the clients about the game in general. 
    /// </summary>
    public class ServerInfo : IProtocolToken
    {
        /// <summary>
        /// Written as an int and then a bool, and read back in the same order.
        /// </summary>
        public int serverID;
        public bool privateSession;

        public void Write(UdpPacket packet)
        {
            packet.WriteInt(serverID);
            packet.WriteBool(privateSession);
        }

        public void Read(UdpPacket packet)
        {
            serverID = packet.ReadInt();
            privateSession = packet.ReadBool();
        }
    }

    /// <summary>
    /// ConnectionInfo token is sent from client to the server when connecting to the session hosted
    /// by the server. Since this is connect mewssage (connect request?) there's no negotiation about the 
    /// validity of the parameters, and there's no accept-mechanism. Server just receives the message and acts
    /// accordingly - those validity checks and actions have to be handled manually. 
    /// </summary>
    public class ConnectionInfo : IProtocolToken
    {
        public Guid connectionID;
        public string password, nickname, colorKey, version;

        public void Write(UdpPacket packet)
        {
            // The field order is Guid, password, nickname, colorKey, version, and Read must match
            // it exactly.
            packet.WriteGuid(connectionID);
            packet.WriteString(password);
            packet.WriteString(nickname);
            packet.WriteString(colorKey);
            packet.WriteString(version);
        }

        public void Read(UdpPacket packet)
        {
            connectionID = packet.ReadGuid();
            password = packet.ReadString();
            nickname = packet.ReadString();
            colorKey = packet.ReadString();
            version = packet.ReadString();
        }
    }

    /// <summary>
    /// Token for sending the index of the loading object the server is loading to the clients
    /// when the client is connecting.
    /// </summary>
    public class LoadingObjectInfo : IProtocolToken
    {
        public int index;
        
        // World shrinking properties
        public float xScale;
        public float yScale;
        public float zScale;

        public void Write(UdpPacket packet)
        {
            // The index comes first, then the three scale floats in x, y, z order.
            packet.WriteInt(index);
            packet.WriteFloat(xScale);
            packet.WriteFloat(yScale);
            packet.WriteFloat(zScale);
        }

        public void Read(UdpPacket packet)
        {
            index = packet.ReadInt();
            xScale = packet.ReadFloat();
            yScale = packet.ReadFloat();
            zScale = packet.ReadFloat();
        }
    }

    /// <summary>
    /// TankSettings token is sent from the server to all clients when a new player has connected. The token contains
    /// unique player id (not to be mixed with the actual entity or owner id) and nickname of the player, and is used
    /// to register a new player with that id and to update the player list with that nickname.
    /// </summary>
    public class TankSettings : IProtocolToken
    {
        public int playerID;
        public string nickname;
        public int spawningOrder; // 1st, 2nd, 3rd, or 4th player, used to determine spawn location
        public string colorKey;

        public void Write(UdpPacket packet)
        {
            // The order is int, string, int, string, and it is mirrored in Read.
            packet.WriteInt(playerID);
            packet.WriteString(nickname);
            packet.WriteInt(spawningOrder);
            packet.WriteString(colorKey);
        }

        public void Read(UdpPacket packet)
        {
            playerID = packet.ReadInt();
            nickname = packet.ReadString();
            spawningOrder = packet.ReadInt();
            colorKey = packet.ReadString();
        }
    }
    
    /// <summary>
    /// TankControlGainedToken is used to request the server to give ownership of the tank to the requesting client.
    /// </summary>
    public class TankControlGainedToken : IProtocolToken
    {
        public int playerType;

        public void Write(UdpPacket packet)
        {
            packet.WriteInt(playerType);
        }

        public void Read(UdpPacket packet)
        {
            playerType = packet.ReadInt();
        }
    }
    
    /// <summary>
    /// ControlledMissileSettings token is used when server is sending a controllable missile to a player.
    /// Token defines the owner of the missile for destroying purposes when owner disconnects, so its 
    /// not just an unmovable sitting missile that is floating around.  
    /// </summary>
    public class ControlledMissileSettings : IProtocolToken
    {
        public int owner;

        public void Write(UdpPacket packet)
        {
            packet.WriteInt(owner);
        }

        public void Read(UdpPacket packet)
        {
            owner = packet.ReadInt();
        }
    }
    
    /// <summary>
    /// GeneralEntity token is used when taking control of an asset that doesn't require any special communication or set properties.
    /// For example the game camera which in the past required clients token but doesn't anymore.
    /// </summary>
    public class GeneralEntity : IProtocolToken
    {
        public int playerID;

        public void Write(UdpPacket packet)
        {
            packet.WriteInt(playerID);
        }

        public void Read(UdpPacket packet)
        {
            playerID = packet.ReadInt();
        }
    }

    /// <summary>
    /// ByteArrayToken token is sent from the clients to the server during the connection process. 
    /// It's used to send the avatar of the player, i.e. a PNG image of arbitrary dimensions 
    /// converted into a byte array using EncodeToPNG(). Clients then read the data and convert
    /// it into a Texture2D using standard LoadImage()
    /// </summary>
    public class ByteArrayToken : IProtocolToken
    {
        public int count;
        public byte[] array;

        public void Write(UdpPacket packet)
        {
            // count is written separately ahead of the array, and Read uses it to size the buffer.
            // It has to equal array.Length, because Read allocates count bytes and fills that
            // buffer from the packet.
            packet.WriteInt(count);
            packet.WriteByteArray(array);
        }

        public void Read(UdpPacket packet)
        {
            count = packet.ReadInt();
            // The count is validated before allocating. It must not be negative, count * 8 must
            // not overflow int, and the packet must still hold count * 8 bits. For example, count
            // 1000 needs 8000 readable bits. If any check fails, the result is an empty array with
            // count 0 rather than an exception.
            if (count < 0 || count > int.MaxValue / 8 || !packet.CanRead(count * 8))
            {
                count = 0;
                array = new byte[0];
                return;
            }
            array = new byte[count];
            packet.ReadByteArray(array);
        }
    }

    /// <summary>
    /// ConnectedClient token is sent from the server to clients who have already connected when 
    /// new clients are joining in. It is used to inform the old clients about the GUID and
    /// selected colors of the new clients. 
    /// </summary>
    public class ConnectedClient : IProtocolToken
    {
        public Guid connectionID;
        public int player;

        public void Write(UdpPacket packet)
        {
            // The Guid is written first, then the player int.
            packet.WriteGuid(connectionID);
            packet.WriteInt(player);
        }

        public void Read(UdpPacket packet)
        {
            connectionID = packet.ReadGuid();
            player = packet.ReadInt();
        }
    }

    /// <summary>
    /// ConnectionRefusedReason token is sent from the server to the client if the server
    /// refuses the client without proper handshake, so the client would not receive the
    /// accepted token. If this is message is received by the client, the reason variable 
    /// should have an integer value with some explanation as to why the client was refused. 
    /// For example if connecting client has a different version of the software than the
    /// server, the reason could be 1 or 0 for example. The handling of different values
    /// must be dealed with in Network_Director. 
    /// </summary>
    public class ConnectionRefusedReason : IProtocolToken
    {
        public string version;
        public int reason;

        public void Write(UdpPacket packet)
        {
            // The version string comes before the reason int, and Read follows that order.
            packet.WriteString(version);
            packet.WriteInt(reason);
        }

        public void Read(UdpPacket packet)
        {
            version = packet.ReadString();
            reason = packet.ReadInt();
        }
    }

    /// <summary>
    /// CustomDisconnectReason token is used to inform the connected clients about 
    /// the reason the server is about to dc them. 
    /// </summary>
    public class CustomDisconnectReason : IProtocolToken
    {
        public int reason;

        public void Write(UdpPacket packet)
        {
            packet.WriteInt(reason);
        }
        public void Read(UdpPacket packet)
        {
            reason = packet.ReadInt();
        }
    }

    public class VehicleToken : IProtocolToken
    {
        /// <summary>
        /// The two bools are written in declaration order: spawnAoe first, then active.
        /// </summary>
        public bool spawnAoe, active;

        public void Write(UdpPacket packet)
        {
            packet.WriteBool(spawnAoe);
            packet.WriteBool(active);
        }

        public void Read(UdpPacket packet)
        {
            spawnAoe = packet.ReadBool();
            active = packet.ReadBool();
        }
    }

    public class OrbitalStrikeSeeds : IProtocolToken
    {
        /// <summary>
        /// All the seeds travel together as a single string.
        /// </summary>
        public string seeds;

        public void Write(UdpPacket packet)
        {
            packet.WriteString(seeds);
        }

        public void Read(UdpPacket packet)
        {
            seeds = packet.ReadString();
        }
    }

    public class IonCannonSettings : IProtocolToken
    {
        public int owner;
        public float x, z;

        public void Write(UdpPacket packet)
        {
            // The order is owner, then x, then z, and Read mirrors it.
            packet.WriteInt(owner);
            packet.WriteFloat(x);
            packet.WriteFloat(z);
        }

        public void Read(UdpPacket packet)
        {
            owner = packet.ReadInt();
            x     = packet.ReadFloat();
            z     = packet.ReadFloat();
        }
    }
}
