namespace ZenroLin.Mobile.Devices.Hw.Base
{
    /// <summary>
    /// Common base of the service's devices (barcode reader, barcode imager, imager).
    /// </summary>
    public interface IPeripheralBase
    {
    }
}
