using System;

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Represents a copyright attribute to prevent or deter blind disassembly using ILDASM.
    /// Merged with 004_BelteBex's copy, which holds the constructor.
    /// </summary>
    sealed public partial class SuppressIldasmAttribute : Attribute
    {
    }
}
