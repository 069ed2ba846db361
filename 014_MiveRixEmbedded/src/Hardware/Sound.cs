using System;
using System.IO;
using System.Runtime.InteropServices;

namespace MiveRix.Embedded.Hardware
{
    /// <summary>
    /// Plays success and failure sounds. Which output is used is decided once, in the constructor,
    /// from a value the kernel reports; only the speaker path can actually play anything here.
    /// </summary>
    public partial class Sound
    {
        // Members stand in the other copy of this class.
    }
}
