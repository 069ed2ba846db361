namespace AlriLor.FingerprintManager
{
    using AlriLor.Peripherals;

    /// <summary>
    /// The contract reader plug-ins export their discovery class under
    /// ([Export(typeof(IFingerprintReaderDiscovery))]); ImportedType is an IFingerprintReader.
    /// </summary>
    public interface IFingerprintReaderDiscovery : IPeripheralDiscovery
    {
    }
}
