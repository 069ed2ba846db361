namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Summary for SuppressILDasmAttribute
    /// Represents a copyright attribute to prevent or deter blind disassembly using ILDASM.
    /// </summary>
    public sealed partial class SuppressIldasmAttribute
        : Attribute
    {
        /// <summary>
        /// This type carries no data. Its presence on a target is all it conveys.
        /// </summary>
        public SuppressIldasmAttribute()
        {
        }
    }
}
