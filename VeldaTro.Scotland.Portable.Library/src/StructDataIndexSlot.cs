using System;
using System.Buffers.Binary;

namespace VeldaTro.Scotland.Portable.Library
{
    /// <summary>
    /// One 32-byte slot of the index: 28 bytes of fields, then 4 lock bytes. A struct, so that a
    /// copy kept by the engine does not change when the current slot is read or written.
    /// </summary>
    public struct StructDataIndexSlot
    {
        public long SerialNumber;
        /// <summary>
        /// 1-based, so 0 means the record has not been saved yet.
        /// </summary>
        public long AddressInData;
        public int ByteLength;
        public int SlotSequence;
        public int SlotNumber;

        public byte[] ToBytesAll()
        {
            byte[] asBytes = new byte[32];
            BinaryPrimitives.WriteInt64LittleEndian(asBytes.AsSpan(0), SerialNumber);
            BinaryPrimitives.WriteInt64LittleEndian(asBytes.AsSpan(8), AddressInData);
            BinaryPrimitives.WriteInt32LittleEndian(asBytes.AsSpan(16), ByteLength);
            BinaryPrimitives.WriteInt32LittleEndian(asBytes.AsSpan(20), SlotSequence);
            BinaryPrimitives.WriteInt32LittleEndian(asBytes.AsSpan(24), SlotNumber);
            return asBytes;
        }

        /// <summary>
        /// Reads back the 28 bytes of fields, leaving out the lock bytes.
        /// </summary>
        public void FromBytesInfo(byte[] asBytes)
        {
            SerialNumber = BinaryPrimitives.ReadInt64LittleEndian(asBytes.AsSpan(0));
            AddressInData = BinaryPrimitives.ReadInt64LittleEndian(asBytes.AsSpan(8));
            ByteLength = BinaryPrimitives.ReadInt32LittleEndian(asBytes.AsSpan(16));
            SlotSequence = BinaryPrimitives.ReadInt32LittleEndian(asBytes.AsSpan(20));
            SlotNumber = BinaryPrimitives.ReadInt32LittleEndian(asBytes.AsSpan(24));
        }
    }
}
