/*
 * Holds the person and document fields that a decoder fills in. Being a DecodedPayload, it can be
 * returned by BarcodeManager.DecodeBarcode, which stamps its DecodingTime before handing it back.
 */
namespace AlriLor.Peripherals
{
    using System;

    /// <summary>
    /// A decoded identity document: the person fields a host copies.
    /// </summary>
    public class DecodedCredential : DecodedPayload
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
        /// These dates are nullable, so a date the barcode does not carry stays null instead of
        /// turning into a default date.
        /// </summary>
        public DateTime? DayOfBirth { get; set; }

        public DateTime? DocumentExpiryDate { get; set; }

        public DateTime? DocumentIssueDate { get; set; }

        public byte[] FacialImageBinary { get; set; }

        /// <summary>
        /// Null means no gender was set, which is not the same as Gender.Unknown, the enum's zero
        /// value.
        /// </summary>
        public Gender? Gender { get; set; }
    }
}
