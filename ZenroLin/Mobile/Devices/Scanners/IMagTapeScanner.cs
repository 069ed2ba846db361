namespace ZenroLin.Mobile.Devices.Scanners
{
    /// <summary>
    /// A magnetic stripe reader. No device assembly here has one, so no member is used.
    /// </summary>
    public interface IMagTapeScanner
    {
    }
}
