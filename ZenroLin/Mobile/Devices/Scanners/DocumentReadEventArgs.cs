using System;

namespace ZenroLin.Mobile.Devices.Scanners
{
    /// <summary>
    /// A captured document image. Nothing raises it here, so it carries no member.
    /// </summary>
    public class DocumentReadEventArgs : EventArgs
    {
    }
}
