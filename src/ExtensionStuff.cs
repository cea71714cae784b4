/*
 * Converts arrays of Vector3 to one flat byte array and back, twelve bytes per vector as three
 * floats in the machine's byte order, so mesh vertices can travel as raw messages. SerializeMesh
 * copies each vector's ToBytes output into its slot, and DeserializeMesh reads each twelve-byte
 * block back with DebyteV3.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Il2CppDummyDLL;
using MelonLoader;
using ModThatIsNotMod;
using ModThatIsNotMod.MonoBehaviours;
using UnityEngine;

namespace the_backrooms
{
    public static class ExtensionStuff
    {
        public static IEnumerable<T> Flatten<T>(this IEnumerable<IEnumerable<T>> arrarr)
        {
            // Each inner sequence is chained on with Concat, so nothing is copied until the result
            // is enumerated.
            IEnumerable<T> things = new List<T>();
            for (var i = 0; i < arrarr.Count(); i++)
            {
                things = things.Concat(arrarr.ElementAt(i));
            }

            return things;
        }

        public static byte[] SerializeMesh(Vector3[] vectors)
        {
            // Each vector takes 12 bytes, three 4-byte floats, so 2 vectors give a 24-byte array
            // and vector i starts at byte i * 12.
            var bytes = new byte[vectors.Length * 4 * 3];

            for(var i = 0; i < vectors.Length; i++)
            {
                var offset = i * 4 * 3;
                var vectorBytes = vectors[i].ToBytes();
                Buffer.BlockCopy(vectorBytes, 0, bytes, offset, 12);
            }

            return bytes;
        }

        public static byte[] ToBytes(this Vector3 vec)
        {
            // The byte[][] overload below is chosen here, and the result holds x, y, z in that
            // order.
            return new[] { BitConverter.GetBytes(vec.x), BitConverter.GetBytes(vec.y), BitConverter.GetBytes(vec.z) }.Flatten();
        }

        public static byte[] Flatten(this byte[][] arrarr)
        {
            var offset = 0;
            // Inner arrays of differing length are packed end to end, with offset advancing by
            // each one's length.
            var totalLength = arrarr.Sum(arr => arr.Length);
            var bytes = new byte[totalLength];

            for (var i = 0; i < arrarr.Length; i++)
            {
                Buffer.BlockCopy(arrarr[i], 0, bytes, offset, arrarr[i].Length);

                offset += arrarr[i].Length;
            }

            return bytes;
        }

        public static Vector3[] DeserializeMesh(byte[] bytes)
        {
            var VectorSize = 3 * 4;
            // Integer division drops a trailing partial vector from the count, and the loop below
            // stops before it.
            var arrSize = bytes.Length / VectorSize;
            var vectors = new Vector3[arrSize];

            for(var i = 0; i + VectorSize <= bytes.Length; i += VectorSize)
            {
                // i steps by 12, so i / 12 is the vector index: bytes 24 to 35 become vectors[2].
                vectors[i / VectorSize] = DebyteV3(bytes, i);
            }

            return vectors;
        }

        public static Vector3 DebyteV3(byte[] bytes, int startIdx = 0)
        {
            return new Vector3(BitConverter.ToSingle(bytes, startIdx), BitConverter.ToSingle(bytes, startIdx + 4), BitConverter.ToSingle(bytes, startIdx + 8));
        }
    }
}
