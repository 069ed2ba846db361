/*
 * Holds the fields the decoder extracts from an ID number. DisplayOptions gives each property a
 * label and marks it displayable. XmlRoot names the serialized element "Data".
 */
using System;
using System.Xml.Serialization;
using AlriLor.Peripherals;

namespace SAIDDecoder
{
	/// <summary>
	/// The information parsed from a South African ID number barcode
	/// </summary>
	[XmlRoot("Data")]
    public class SAIDNumberInfo : DecodedPayload
	{
		[DisplayOptions("Gender", CanDisplay = true)]
		public Gender Gender
		{
			get;
			set;
		}
		
		[DisplayOptions("Date of Birth", CanDisplay = true)]
		public DateTime Dob
		{
			get;
			set;
		}

        [DisplayOptions("SA Citizen", CanDisplay = true)]
		public string SACitizen
		{
			get;
			set;
		}
		
		[DisplayOptions("Age", CanDisplay = true)]
		public string Age
		{
			get;
			set;
		}
		
		[DisplayOptions("ID Number", CanDisplay = true)]
		public string IdNumber
		{
			get;
			set;
		}
	}
}
