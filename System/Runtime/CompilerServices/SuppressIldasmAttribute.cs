namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Summary for SuppressILDasmAttribute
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
