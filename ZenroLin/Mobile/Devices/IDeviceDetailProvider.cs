namespace ZenroLin.Mobile.Devices
{
    /// <summary>
    /// Details of the device the application runs on.
    /// </summary>
    public interface IDeviceDetailProvider
    {
        string GetSerialNumber();
    }
}
