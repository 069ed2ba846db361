namespace AlriLor.Peripherals
{
    using System;

    /// <summary>
    /// The class a plug-in marks with [Export(typeof(...Discovery))]: it names the peripheral
    /// type the manager creates.
    /// </summary>
    public interface IPeripheralDiscovery
    {
        Type ImportedType { get; }
    }
}
