namespace ZenroLin.Mobile.Devices
{
    /// <summary>
    /// What the application asks a device assembly for to take photos.
    /// </summary>
    public interface ICameraProvider
    {
        ICameraControl GetCameraControl();

        bool HasCamera { get; }
    }
}
