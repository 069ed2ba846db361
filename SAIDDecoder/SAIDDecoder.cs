/*
 * Decodes a 13-byte South African ID barcode. It checks the control digit, then derives the date
 * of birth, age, gender and citizenship into a SAIDNumberInfo. The caller must set Payload before
 * calling Decode. On success, Decode also returns the raw bytes in a dictionary under the "raw
 * barcode" key. Any failed check or parse exception yields false.
 */
using System;
using AlriLor.BarcodeManager;
using AlriLor.Peripherals;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.Text;
using System.Globalization;

namespace SAIDDecoder
{
    /// <summary>
    /// South African ID number barcode decoder.
    /// 
    /// Expects 13 ASCII digits: date of birth (YYMMDD), gender sequence,
    /// citizenship digit, a further digit and the control digit.
    /// </summary>
    public class SAIDDecoder : IBarcodeDataDecoder
    {
		/// <summary>
		/// The discovery class in the same assembly also returns this string, so both report the
		/// same description.
		/// </summary>
		internal static String informationString = "SA ID Decoder";
		
        #region Read-only Properties
        /// <summary>
        /// The byte array containing the raw, undecoded data
        /// </summary>
        /// <value>
        /// The payload.
        /// </value>
        public byte[] Payload
        {
            get;
            set;
        }
		
		/// <summary>
		/// Both outputs stay null whenever false is returned. Non-digit characters make a parse
		/// throw, and that exception is swallowed into false.
		/// </summary>
		public bool Decode (out DecodedPayload decodedPayload, out Dictionary<string, object> binaryPayload)
		{
			decodedPayload = null;
			binaryPayload = null;  
			try {

                SAIDNumberInfo numberInfo = new SAIDNumberInfo();
				if (this.Payload == null)
					return false;
				if (this.Payload.Length != 13)
					return false;

			
				String idstring = System.Text.Encoding.ASCII.GetString(this.Payload, 0, this.Payload.Length);
				
				string result = "0";
				int i, doubledDigitSum, evenSum = 0, oddSum = 0, pos = 0;
				string evenStr = "";
				
				// Only positions 0 to 11 are used. Even-indexed digits are summed directly, while
				// odd-indexed digits are concatenated into one number for doubling.
				foreach (char ch in idstring.ToList()) {
					if (pos < 12) {
						if ((pos & 1) == 1){
							evenStr += idstring[pos];
						} else {
							i = Byte.Parse(idstring.Substring(pos, 1));
							oddSum += i;
						}
					}
					pos++;
				}
				// Example: the odd-position digits "123456" double to 246912, whose digits sum to
				// 24 on the next line.
				evenStr = ((Int32.Parse(evenStr))*2).ToString(System.Globalization.CultureInfo.InvariantCulture);
				doubledDigitSum = evenStr.Aggregate(0,( sum ,digit ) => sum + Byte.Parse(digit.ToString(System.Globalization.CultureInfo.InvariantCulture)));
				int total = oddSum + doubledDigitSum; 
				// The outer modulo maps a total ending in 0 to 0 instead of 10. For example, a
				// total of 47 gives 3.
				int controlDigit = (10 - total % 10) % 10;
				result = controlDigit.ToString(System.Globalization.CultureInfo.InvariantCulture);
				if (result[0] != idstring[12]) return false;
				
				// A two-digit year is first read as 20YY, and a future date is pushed back one
				// century. For example, 990101 becomes 1999. An impossible month or day throws
				// here.
				DateTime dob = DateTime.ParseExact("20" + idstring.Substring( 0,6), "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture);
				if (DateTime.Now.CompareTo(dob) < 0) {
					dob = dob.AddYears(-100); //subtract a 100 years
				}
				//calc age
				DateTime birth = new DateTime(1,1,1);
				// The elapsed time is added to 0001-01-01, so each calendar component minus one
				// gives the count of years, months and days.
				DateTime span = birth.Add(System.DateTime.Now.Subtract(dob));
				
				string age = string.Format("{0} Yrs, {1} Mths, {2} Days, {3} Hrs, {4} Mins, {5} Sec.",span.Year-1,span.Month-1,span.Day-1,
				                                                    span.Hour,span.Minute,span.Second);
				
				//get dob
				numberInfo.Dob = dob;
				//get Gender
				numberInfo.Gender =  Byte.Parse(idstring.Substring(6,1))>=5 ?  Gender.Male :  Gender.Female;
				//get Citizen
				numberInfo.SACitizen = Byte.Parse(idstring.Substring(10,1)) == 0 ? "Yes" : "No";
				//calc age
				numberInfo.Age = age;
				numberInfo.DocumentType = "ID ZA";
				numberInfo.IdNumber = idstring;
				
				decodedPayload = numberInfo;
				
				//Only set the original payload if something more 'digestable' - decodedPayload is relevant.
				binaryPayload = new Dictionary<string, object>();
				
				decodedPayload.RawDataIndex = "raw barcode";
				binaryPayload.Add(decodedPayload.RawDataIndex, this.Payload);
				
				return true;	
				
				
			} catch (Exception) {
			}
			return false;
			
		}
		
		public string Information
		{
			get { return SAIDDecoder.informationString; }
		}
		
		public byte Piority {
			get {
				return 199;
			}
		}

        public object ConfigClass
        {
            get;

            set;
        }

        public string ConfigDisplayName
        {
            get { return "SA ID Doc"; }
        }

        public bool IsConfigurable
        {
            get { return false; }
        }
        #endregion
    }
}
