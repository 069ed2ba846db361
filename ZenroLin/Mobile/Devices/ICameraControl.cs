namespace ZenroLin.Mobile.Devices
{
    /// <summary>
    /// A control that captures an image; the application places it on a form and reads the
    /// image back as text.
    /// </summary>
    public interface ICameraControl
    {
        void StartPreview();

        void RemoveHandlers();

        void DisconnectCamera();

        bool Base64EncodeToText { get; set; }

        string FileName { get; set; }

        string Text { get; set; }
    }
}
