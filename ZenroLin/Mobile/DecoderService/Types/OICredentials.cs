/*
 * Holds the results of decoding a document barcode as plain property bags with no logic. A common
 * base holds the document type, the decode time and the named binaries. A person record builds on
 * that base, and the driver's licence builds on the person record, while the vehicle disc and ID
 * number records derive straight from the base. The barcode packet's Credential carries any of
 * these types as XML.
 */
using System;
using AlriLor.Peripherals;

namespace ZenroLin.Mobile.DecoderService.Types
{

    /// <summary>
    /// A named binary of a decoded barcode; the raw barcode is the one named by RawDataIndex.
    /// </summary>
    public class OICredBinary
    {
        public string Name { get; set; }

        public byte[] Value { get; set; }
    }

    public class OICredBase
    {
        public string DocumentType { get; set; }

        /// <summary>
        /// This is not nullable, so an unset time reads as DateTime.MinValue.
        /// </summary>
        public DateTime DecodingTime { get; set; }

        public string RawDataIndex { get; set; }

        public OICredBinary[] Binary { get; set; }
    }

    public class OICredPerson : OICredBase
    {
        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string NamePrefix { get; set; }

        public string NamePostfix { get; set; }

        public string Initials { get; set; }

        public string DocumentIdentifier { get; set; }

        public string PersonIdentifier { get; set; }

        public string PersonIdentifierType { get; set; }

        public string CountryOfResidence { get; set; }

        public string CountryOIssue { get; set; }

        public string IssuePlace { get; set; }

        /// <summary>
        /// These dates are nullable, so a date the document lacks stays null; OISAID's Dob is not
        /// nullable and defaults to DateTime.MinValue.
        /// </summary>
        public DateTime? DayOfBirth { get; set; }

        public DateTime? DocumentExpiryDate { get; set; }

        public DateTime? DocumentIssueDate { get; set; }

        public byte[] FacialImageBinary { get; set; }

        public Gender Gender { get; set; }
    }

    /// <summary>
    /// SA driver's licence.
    /// </summary>
    public class OISADL : OICredPerson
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

    /// <summary>
    /// SA vehicle licence disc.
    /// </summary>
    public class OISAVL : OICredBase
    {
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
        /// ValidUntil is kept as text, unlike the DateTime dates of the person records, so nothing
        /// here parses or checks it.
        /// </summary>
        public string ValidUntil { get; set; }

        public string DocumentSubType { get; set; }
    }

    /// <summary>
    /// SA ID number.
    /// </summary>
    public class OISAID : OICredBase
    {
        /// <summary>
        /// Age is text held apart from Dob, so nothing here keeps the two consistent.
        /// </summary>
        public string Age { get; set; }

        public DateTime Dob { get; set; }

        /// <summary>
        /// OISAID declares its own Gender because it derives from OICredBase and not from
        /// OICredPerson.
        /// </summary>
        public Gender Gender { get; set; }

        public string SACitizen { get; set; }

        public string IdNumber { get; set; }
    }
}
