using System;
using AlriLor.BarcodeManager;
using AlriLor.EF;
using AlriLor.Peripherals;

namespace SAIDDecoder
{
	/// <summary>
	/// The discovery class for the SA ID decoder add-in.
	/// This class just defines some meta information for the
	/// decoder it exports.
	/// </summary>
	[Export(typeof(IDataDecoderDiscovery))]
    public class SAIDDecoderDiscovery : IBarcodeDataDecoderDiscovery
	{
        /// <summary>
        /// Shares the decoder's informationString so discovery and decoder report the same text.
        /// </summary>
        public string Information
        {
            get { return SAIDDecoder.informationString; }
        }

        public Type ImportedType
        {
            // Tells the host which decoder type this discovery entry exports.
            get { return typeof(SAIDDecoder); }
        }
    }
}
