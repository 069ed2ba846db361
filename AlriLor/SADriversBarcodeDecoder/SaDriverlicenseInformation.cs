namespace AlriLor.SADriversBarcodeDecoder
{
    using AlriLor.Peripherals;

    /// <summary>
    /// Result of an SA driver's licence barcode decode: the person fields and the licence fields.
    /// </summary>
    public class SaDriverlicenseInformation : DecodedCredential
    {
        public string DL_Restrictions { get; set; }

        public string DL_IssueNo { get; set; }

        public string DL_LicenceType { get; set; }

        public string DL_LicenceState { get; set; }

        public string DL_Endorsement { get; set; }

        public string DL_ClassCode { get; set; }

        public string DL_ClassRestriction { get; set; }

        public string DL_ClassFirstIssue { get; set; }

        public string DL_PermitCategories { get; set; }

        public string DL_PermitExpiry { get; set; }
    }
}
