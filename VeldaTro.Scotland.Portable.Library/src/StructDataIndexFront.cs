using System;
using System.Buffers.Binary;

namespace VeldaTro.Scotland.Portable.Library
{
    /// <summary>
    /// The index file's 28-byte front page: five ints, then the front lock (bytes 20..23) and the
    /// add lock (bytes 24..27), which hold no data.
    /// </summary>
    public struct StructDataIndexFront
    {
        public int Version;
        public int HashHeader;
        public int SequenceWholeIndex;
        public int Slots;
        public int SequenceAnyChange;

        /// <summary>
        /// Little-endian on every machine, so each process reads the same numbers; the lock bytes
        /// are written as zero.
        /// </summary>
        public byte[] ToBytesAll()
        {
            byte[] asBytes = new byte[28];
            BinaryPrimitives.WriteInt32LittleEndian(asBytes.AsSpan(0), Version);
            BinaryPrimitives.WriteInt32LittleEndian(asBytes.AsSpan(4), HashHeader);
            BinaryPrimitives.WriteInt32LittleEndian(asBytes.AsSpan(8), SequenceWholeIndex);
            BinaryPrimitives.WriteInt32LittleEndian(asBytes.AsSpan(12), Slots);
            BinaryPrimitives.WriteInt32LittleEndian(asBytes.AsSpan(16), SequenceAnyChange);
            return asBytes;
        }

        /// <summary>
        /// Reads back the first 20 bytes of the front page.
        /// </summary>
        public void FromBytesInfo(byte[] asBytes)
        {
            Version = BinaryPrimitives.ReadInt32LittleEndian(asBytes.AsSpan(0));
            HashHeader = BinaryPrimitives.ReadInt32LittleEndian(asBytes.AsSpan(4));
            SequenceWholeIndex = BinaryPrimitives.ReadInt32LittleEndian(asBytes.AsSpan(8));
            Slots = BinaryPrimitives.ReadInt32LittleEndian(asBytes.AsSpan(12));
            SequenceAnyChange = BinaryPrimitives.ReadInt32LittleEndian(asBytes.AsSpan(16));
        }
    }
}
