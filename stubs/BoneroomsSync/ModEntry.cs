// Stand-in for the BoneroomsSync module, a game-network layer that no registry serves. Its "network" is a file:
// a host writes each message to it, and a client reads them back and hands them to WallGen.
// BONEROOMS_ROLE (host or client; unset means single player) and BONEROOMS_LINK (the file, default bonerooms.link).
using System;
using System.IO;
using MelonLoader;
using the_backrooms;

[assembly: MelonInfo(typeof(BoneroomsSync.ModEntry), "BoneroomsSync", "1.0.0", "stand-in")]

namespace BoneroomsSync
{
    public class ModEntry : MelonMod
    {
        public static int Sent;
        public static long SentBytes;
        static long readUpTo;

        static string Link => Environment.GetEnvironmentVariable("BONEROOMS_LINK") ?? "bonerooms.link";

        public static void StartModule()
        {
            var role = Environment.GetEnvironmentVariable("BONEROOMS_ROLE");
            if (role != "host" && role != "client")
                return;
            WallGen.isNetworked = true;
            WallGen.isHost = role == "host";
            readUpTo = 0;
            if (!WallGen.isHost)
                return;
            Sent = 0;
            SentBytes = 0;
            File.WriteAllBytes(Link, new byte[0]);
            WallGen.sendData = (type, data) =>
            {
                using (var writer = new BinaryWriter(File.Open(Link, FileMode.Append)))
                {
                    writer.Write((byte)type);
                    writer.Write(data.Length);
                    writer.Write(data);
                }
                Sent++;
                SentBytes += data.Length;
            };
        }

        /// <summary>A client hands on every whole message that has arrived since the last frame.</summary>
        public override void OnUpdate()
        {
            if (!WallGen.isNetworked || WallGen.isHost || !File.Exists(Link))
                return;
            using (var reader = new BinaryReader(File.OpenRead(Link)))
            {
                reader.BaseStream.Position = readUpTo;
                while (reader.BaseStream.Length - readUpTo >= 5)
                {
                    var type = (WallGen.NetworkMessageType)reader.ReadByte();
                    var length = reader.ReadInt32();
                    if (reader.BaseStream.Length - reader.BaseStream.Position < length)
                        break;
                    var data = reader.ReadBytes(length);
                    readUpTo = reader.BaseStream.Position;
                    WallGen.receiveData?.Invoke(type, data);
                }
            }
        }
    }
}
