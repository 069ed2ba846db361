/*
 * Holds the settable fields of a vehicle licence disc decode. Being a DecodedPayload, it is what
 * BarcodeManager.DecodeBarcode returns when this decoder succeeds.
 */
namespace AlriLor.SAVehicleLicenseBarcodeDecoder
{
    using AlriLor.Peripherals;

    /// <summary>
    /// Result of an SA vehicle licence disc barcode decode.
    /// </summary>
    public class SaVehicleLicenseInformation : DecodedPayload
    {
        /// <summary>
        /// This is only a flag on the result; the class does not act on it, so callers decide what
        /// a false value means.
        /// </summary>
        public bool ChecksumOK { get; set; }

        public string NaTISUserNum { get; set; }

        public string BarcodeVersion { get; set; }

        public string DocControlNum { get; set; }

        public string Vehicle_Registration { get; set; }

        public string Vehicle_Registernumber { get; set; }

        public string Vehicle_Description { get; set; }

        public string Vehicle_Make { get; set; }

        public string Vehicle_Model { get; set; }

        public string Vehicle_Colour { get; set; }

        public string VehicleIdentificationNumber { get; set; }

        public string Vehicle_EngineNum { get; set; }

        /// <summary>
        /// The value is kept as text, unlike the nullable dates of DecodedCredential, so nothing
        /// here parses it.
        /// </summary>
        public string ValidUntil { get; set; }

        public string DocumentSubType { get; set; }
    }
}
