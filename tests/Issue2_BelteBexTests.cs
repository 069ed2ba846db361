/*
 * Serializes three BelteBex.Register types with XmlSerializer and checks both sides of each round
 * trip: the written XML (each type's own element namespace, base64 bytes, a nil header, omitted
 * unset fields) and the values read back.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using BelteBex.Register;
using Xunit;

namespace ZenroLin.Mobile.Tests
{
	public class Issue2_BelteBexTests
	{
		/// <summary>
		/// Serializes once and uses the same text for both the parsed XML and the deserialized
		/// copy, so the XML checks and the value checks see identical output.
		/// </summary>
		private static T RoundTrip<T>(T value, out XDocument xml)
		{
			var serializer = new XmlSerializer(typeof(T));
			var writer = new StringWriter();
			serializer.Serialize(writer, value);
			xml = XDocument.Parse(writer.ToString());
			return (T)serializer.Deserialize(new StringReader(writer.ToString()));
		}

		[Fact]
		public void PacketsAndPocos_WriteAndReadBackInTheirOwnNamespaces()
		{
			XDocument xml;
			var license = RoundTrip(new PacketLicenseData {DeviceLicenseFileName = "device.lic", LicenseData = new byte[] {1, 2, 3}}, out xml);
			XNamespace types = "http://schemas.datacontract.org/2004/07/AlriLor.Types";
			// XmlSerializer writes a byte[] as base64, so the bytes 1, 2, 3 appear as AQID.
			Assert.Equal("AQID", (string)xml.Root.Element(types + "LicenseData"));
			// RegisterSuccessSpecified was never set, so under the XmlSerializer's Specified
			// pattern RegisterSuccess is left out of the XML.
			Assert.Null(xml.Root.Element(types + "RegisterSuccess"));
			Assert.Equal(new byte[] {1, 2, 3}, license.LicenseData);
			Assert.Equal("device.lic", license.DeviceLicenseFileName);
			Assert.False(license.RegisterSuccessSpecified);

			var reply = RoundTrip(new PacketRegistrationReply {RegistrationData = new byte[] {9}, Result = DeviceRegistrationReply.None, ResultSpecified = true}, out xml);
			XNamespace registration = "http://schemas.datacontract.org/2004/07/alrilor.DeviceRegistrationInterface";
			Assert.NotNull(xml.Root.Element(registration + "Result"));
			// Header was never set, yet it is still written, as an empty element with xsi:nil set
			// to true.
			Assert.Equal("true", (string)xml.Root.Element(registration + "Header").Attribute(XNamespace.Get("http://www.w3.org/2001/XMLSchema-instance") + "nil"));
			Assert.True(reply.ResultSpecified);
			Assert.Equal(new byte[] {9}, reply.RegistrationData);

			var poco = RoundTrip(new DeviceRegistrationPoco {Device = new DevicePoco {Serial = "SN-1", Name = "scanner"}, IsPreAllocated = true, IsPreAllocatedSpecified = true}, out xml);
			XNamespace pocos = "http://schemas.datacontract.org/2004/07/alrilor.Poco.applicationserver";
			Assert.Equal("SN-1", (string)xml.Root.Element(pocos + "Device").Element(pocos + "Serial"));
			Assert.Equal("SN-1", poco.Device.Serial);
			Assert.Equal(true, poco.IsPreAllocated);
			// DeviceId was not given, so its Specified flag reads back false.
			Assert.False(poco.DeviceIdSpecified);
		}
	}
}
