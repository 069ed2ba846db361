using System;
// ReSharper disable CheckNamespace
// ReSharper disable InconsistentNaming
namespace MiveRix.Embedded.Utility
// ReSharper restore CheckNamespace
{
    /// <summary>
    /// Carries power, caps-lock and num-lock changes to subscribers; the enable flags only store
    /// preferences and are not read in this class.
    /// </summary>
    public partial class KeyBoardManager
    {
        // Members stand in the other copy of this class.
    }
}
