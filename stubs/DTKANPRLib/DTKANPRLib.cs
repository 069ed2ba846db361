// Stand-in for DTKANPRLib, the COM interop assembly of the vendor's ANPR (number plate) engine,
// which no package registry serves. Only the types and members ANPRDecode (018) calls, written
// from that caller. The engine object comes from the native CreateANPREngine (DTKANPR.dll);
// under Mono no COM interface comes back through that call, so these are never implemented here.
using System.Runtime.InteropServices;

namespace DTKANPRLib
{
    public enum PlateColorSchemaEnum
    {
    }

    public enum ImageContrastLevelEnum
    {
    }

    public enum PreciseModeEnum
    {
    }

    [ComImport, Guid("6F1C2E0A-9B4D-4C3E-8A51-2D7B0E9C4A11"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ILicenseManager
    {
        void AddLicenseKey(string key);
    }

    /// <summary>
    /// The recognised plates of the last read. Each item is late bound (a COM VARIANT), so the
    /// caller reads ConfidenceLevel, countryCode and Text from it dynamically.
    /// </summary>
    [ComImport, Guid("6F1C2E0A-9B4D-4C3E-8A51-2D7B0E9C4A12"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IPlates
    {
        int Count { get; }

        dynamic this[int index] { get; }
    }

    [ComImport, Guid("6F1C2E0A-9B4D-4C3E-8A51-2D7B0E9C4A10"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ANPREngine
    {
        void Init(bool reserved);

        int MinCharHeight { get; set; }

        int MaxCharHeight { get; set; }

        PlateColorSchemaEnum PlateColorSchema { get; set; }

        ImageContrastLevelEnum ContrastLevel { get; set; }

        PreciseModeEnum PreciseMode { get; set; }

        int DeviationAngle { get; set; }

        void SetCountryCode(string countryCode);

        ILicenseManager LicenseManager { get; }

        void ReadFromMemFile(byte[] buffer, int length, int flags);

        IPlates Plates { get; }

        int RecognitionTime { get; }
    }
}
