/*
 * Decodes barcode data through the shared barcode manager and maps the result to an OICredBase
 * subtype chosen by payload type: driver licence to OISADL, vehicle licence to OISAVL, ID number
 * to OISAID, and anything else to the base type. It then copies attached binaries (byte arrays
 * unchanged, images re-encoded as PNG), common document fields, and person fields when the result
 * is an OICredPerson. The static constructor fetches the manager singleton and powers it off once.
 * Exceptions are logged and Decode returns false.
 */
using AlriLor.BarcodeManager;
using AlriLor.Peripherals;
using AlriLor.SADriversBarcodeDecoder;
using AlriLor.SAVehicleLicenseBarcodeDecoder;
using ZenroLin.Mobile.DecoderService.Types;
using SAIDDecoder;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
namespace ZenroLin.Mobile.DecoderService
{
    public static class SADlVl
    {
        private static Logger logger = null;
        private static BarcodeManager alriLorBarcodeManager = null;
        static SADlVl()
        {
            logger = new Logger();
            alriLorBarcodeManager = BarcodeManager.Instance;
            // Runs once at type initialization, before any Decode call.
            alriLorBarcodeManager.PowerOff();
        }
        /// <summary>
        /// Has an empty body; calling it forces the static constructor to run at that point.
        /// </summary>
        public static void Check() { }
        public static bool Decode(byte[] data, out OICredBase cred)
        {
            cred = null;
            try
            {
                DecodedPayload decoded = null;
                Dictionary<string, object> binaries = null;
                // When the manager reports no decode, no exception is raised, cred stays null and
                // false is returned.
                if (alriLorBarcodeManager.DecodeBarcode(data, ref decoded, ref binaries))
                {
                    OICredBase typedCred = null;
                    // Types are tested in this order and the first match picks the credential
                    // subtype.
                    if (decoded is SaDriverlicenseInformation)
                    {
                        //SA Drvers Liciences
                        var src = decoded as SaDriverlicenseInformation;
                        typedCred = new OISADL();
                        OISADL dst = typedCred as OISADL;
                        dst.DL_Restrictions = src.DL_Restrictions;
                        dst.DL_IssueNo = src.DL_IssueNo;
                        dst.DL_LicenceType = src.DL_LicenceType;
                        dst.DL_LicenceState = src.DL_LicenceState;
                        dst.DL_Endorsement = src.DL_Endorsement;
                        dst.DL_ClassCode = src.DL_ClassCode;
                        dst.DL_ClassRestriction = src.DL_ClassRestriction;
                        dst.DL_ClassFirstIssue = src.DL_ClassFirstIssue;
                        dst.DL_PermitCategories = src.DL_PermitCategories;
                        dst.DL_PermitExpiry = src.DL_PermitExpiry;
                    }
                    else
                        if (decoded is SaVehicleLicenseInformation)
                    {
                        //SA Vechile License
                        typedCred = new OISAVL();
                        var src = decoded as SaVehicleLicenseInformation;
                        OISAVL dst = typedCred as OISAVL;
                        dst.ChecksumOK = src.ChecksumOK;
                        dst.NaTISUserNum = src.NaTISUserNum;
                        dst.BarcodeVersion = src.BarcodeVersion;
                        dst.DocControlNum = src.DocControlNum;
                        dst.Vehicle_Registration = src.Vehicle_Registration;
                        dst.Vehicle_Registernumber = src.Vehicle_Registernumber;
                        dst.Vehicle_Description = src.Vehicle_Description;
                        dst.Vehicle_Make = src.Vehicle_Make;
                        dst.Vehicle_Model = src.Vehicle_Model;
                        dst.Vehicle_Colour = src.Vehicle_Colour;
                        dst.VehicleIdentificationNumber = src.VehicleIdentificationNumber;
                        dst.Vehicle_EngineNum = src.Vehicle_EngineNum;
                        dst.ValidUntil = src.ValidUntil;
                        dst.DocumentSubType = src.DocumentSubType;
                    }
                    else
                        if (decoded is SAIDNumberInfo)
                    {
                        //SA ID Type
                        typedCred = new OISAID();
                        OISAID dst = typedCred as OISAID;
                        SAIDNumberInfo src = decoded as SAIDNumberInfo;
                        // IdNumber is the raw input bytes read as ASCII, not a field of the
                        // decoded object; for example, 13 digit bytes give a 13-character string.
                        String idNo = Encoding.ASCII.GetString(data, 0, data.Length);
                        dst.Age = src.Age;
                        dst.Dob = src.Dob;
                        dst.Gender = src.Gender;
                        dst.SACitizen = src.SACitizen;
                        dst.IdNumber = idNo;
                    }
                    else
                        if (decoded is DecodedCredential)
                    {
                        // A generic decoded credential with no more specific match gets the base
                        // type.
                        typedCred = new OICredBase();
                    }
                    //gather base info
                    cred = typedCred != null ? typedCred : new OICredBase();
                    //binary info
                    if (binaries != null)
                    {
                        List<OICredBinary> bins = new List<OICredBinary>();
                        foreach (var item in binaries)
                        {
                            // Entries that are neither byte arrays nor images are skipped.
                            if (item.Value is byte[])
                                bins.Add(new OICredBinary() { Name = item.Key, Value = item.Value as byte[] });
                            if (item.Value is Image)
                            {
                                using (MemoryStream ms2 = new MemoryStream())
                                {
                                    var img = item.Value as Image;
                                    // Every image is re-encoded to PNG, whatever its source
                                    // format.
                                    img.Save(ms2, ImageFormat.Png);
                                    bins.Add(new OICredBinary() { Name = item.Key, Value = ms2.ToArray() });
                                }
                            }
                        }
                        // When binaries is null, Binary is left unset.
                        cred.Binary = bins.ToArray();
                    }
                    if (decoded != null)
                    {
                        cred.DocumentType = decoded.DocumentType;
                        cred.DecodingTime = decoded.DecodingTime;
                        cred.RawDataIndex = decoded.RawDataIndex;
                    }
                    // Person fields are copied only when the payload is a DecodedCredential and
                    // the chosen credential type is an OICredPerson.
                    if (decoded is DecodedCredential &&
                        cred is OICredPerson)
                    {
                        DecodedCredential srcc = decoded as DecodedCredential;
                        OICredPerson dstt = cred as OICredPerson;
                        dstt.FirstName = srcc.FirstName;
                        dstt.LastName = srcc.LastName;
                        dstt.NamePrefix = srcc.NamePrefix;
                        dstt.NamePostfix = srcc.NamePostfix;
                        dstt.Initials = srcc.Initials;
                        dstt.DocumentIdentifier = srcc.DocumentIdentifier;
                        dstt.PersonIdentifier = srcc.PersonIdentifier;
                        dstt.PersonIdentifierType = srcc.PersonIdentifierType;
                        dstt.CountryOfResidence = srcc.CountryOfResidence;
                        dstt.CountryOIssue = srcc.CountryOIssue;
                        dstt.IssuePlace = srcc.IssuePlace;
                        dstt.DayOfBirth = srcc.DayOfBirth;
                        dstt.DocumentExpiryDate = srcc.DocumentExpiryDate;
                        dstt.DocumentIssueDate = srcc.DocumentIssueDate;
                        dstt.FacialImageBinary = srcc.FacialImageBinary;
                        // A missing gender becomes default(Gender).
                        dstt.Gender = srcc.Gender.HasValue ? srcc.Gender.Value : default(Gender);
                    }
                    return cred != null;
                }
            }
            catch (Exception ex)
            {
                // cred may already be set when an exception is caught here, but the return value
                // is still false.
                logger.Exception(ex, "ProcessPacket");
            }
            return false;
        }
    }
}
