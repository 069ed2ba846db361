using System;

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Represents a copyright attribute to prevent or deter blind disassembly using ILDASM.
    /// </summary>
    sealed public class SuppressIldasmAttribute : Attribute
    {
        /// <summary>
        /// Marker only: it has no state, so only its presence on a target matters.
        /// </summary>
        public SuppressIldasmAttribute()
        {
        }
    }
}
