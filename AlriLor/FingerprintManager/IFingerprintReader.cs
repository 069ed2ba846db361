namespace AlriLor.FingerprintManager
{
    using System;
    using AlriLor.Peripherals;

    /// <summary>
    /// A fingerprint reader device the fingerprint manager drives: it scans until a finger is read
    /// (OnFingerprintScanned with the image, its width and height) or the timeout passes or the
    /// read fails (OnTimeoutOrFail).
    /// </summary>
    public interface IFingerprintReader : IPeripheral
    {
        uint TimeoutInSeconds { get; set; }

        bool KeepPowered { get; set; }

        Action<byte[], int, int> OnFingerprintScanned { get; set; }

        Action OnTimeoutOrFail { get; set; }

        bool StartScanning();

        bool StopScanning();
    }
}
