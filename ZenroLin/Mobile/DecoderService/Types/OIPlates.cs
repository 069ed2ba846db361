/*
 * Holds the ANPR packet's result: the plates that were read, each with its text, country code,
 * recognition time and a confidence level from Low to High.
 */
namespace ZenroLin.Mobile.DecoderService.Types
{
    public enum PlateConfidenceLevel
    {
        Low,
        Average,
        High
    }

    public class OIPlate
    {
        public PlateConfidenceLevel ConfidenceLevel { get; set; }

        public string countryCode { get; set; }

        public string Text { get; set; }

        public int RecognitionTime { get; set; }
    }

    public class OIPlates
    {
        public OIPlate[] Plates { get; set; }
    }
}
