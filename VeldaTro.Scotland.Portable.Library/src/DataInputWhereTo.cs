namespace VeldaTro.Scotland.Portable.Library
{
    /// <summary>
    /// Managed input keeps the data in a file shared through its index; relational input names
    /// its own data file.
    /// </summary>
    public enum DataInputWhereTo
    {
        Managed,
        Relational
    }
}
