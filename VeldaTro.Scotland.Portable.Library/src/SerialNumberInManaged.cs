namespace VeldaTro.Scotland.Portable.Library
{
    /// <summary>
    /// What this process knows of one serial in the managed data: its slot, the slot's sequence
    /// when last seen, and whether the last index scan found it.
    /// </summary>
    public class SerialNumberInManaged
    {
        public long SerialNumber;
        public int SlotNumber;
        public int SlotSequence;
        public bool HasBeenFound;
        public bool HasBeenRead;
    }
}
