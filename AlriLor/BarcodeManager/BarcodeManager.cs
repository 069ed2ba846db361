namespace AlriLor.BarcodeManager
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using AlriLor.Peripherals;

    /// <summary>
    /// Offers a raw barcode to the discovered decoders, highest Piority first, and returns the
    /// first decode. Decoders keep the payload in a property, so decodes run one at a time.
    /// </summary>
    public class BarcodeManager : PeripheralManagerBase
    {
        readonly object decodeLock = new object();

        public static BarcodeManager Instance
        {
            get { return Instance<BarcodeManager>(); }
        }

        protected override IEnumerable<string> GetPeripheralCategories
        {
            get { yield return "BarcodeDecoder"; }
        }

        protected override IEnumerable<Type> DecoderWorkerHelperTypes
        {
            get { yield return typeof(IDataDecoderDiscovery); }
        }

        protected override IEnumerable<Type> DecoderWorkerTypes
        {
            get { yield return typeof(IBarcodeDataDecoder); }
        }

        /// <summary>
        /// This manager holds decoders only; there is no scanner device here to power down.
        /// </summary>
        public void PowerOff()
        {
        }

        public bool DecodeBarcode(byte[] data, ref DecodedPayload decodedPayload, ref Dictionary<string, object> binaryPayload)
        {
            lock (decodeLock)
            {
                foreach (var decoder in PeripheralInstances<IBarcodeDataDecoder>().OrderByDescending(x => x.Piority))
                {
                    try
                    {
                        DecodedPayload payload;
                        Dictionary<string, object> binaries;
                        decoder.Payload = data;
                        if (decoder.Decode(out payload, out binaries))
                        {
                            if (payload != null)
                                payload.DecodingTime = DateTime.Now;
                            decodedPayload = payload;
                            binaryPayload = binaries;
                            return true;
                        }
                    }
                    catch (Exception ex)
                    {
                        Exception(ex, "Decoder {0} failed", decoder.Information);
                    }
                }
            }
            return false;
        }
    }
}
