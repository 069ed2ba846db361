using System;
using MiveRix.Embedded.Decoding;
using ZenroLin.Mobile.Devices.Hw.Base;

namespace ZenroLin.Mobile.Devices.Honeywell.Hw
{
    /// <summary>
    /// Reads barcodes with the decoder: each start runs one decode, and a read is handed on as its
    /// raw bytes with the decoder's code id as the barcode type.
    /// </summary>
    public class BarcodeReader : IBarcodeReader
    {
        private DecodeAssembly decodeAssembly;
        private Logger logger = new Logger();

        public BarcodeReader()
        {
            decodeAssembly = new DecodeAssembly();
            decodeAssembly.DecodeEvent += OnDecode;
        }

        public Action<byte[], string> OnBarcode { get; set; }

        public bool StartScanning()
        {
            try
            {
                decodeAssembly.ScanBarcode();
                return true;
            }
            catch (Exception ex)
            {
                logger.Exception(ex, "StartScanning");
            }
            return false;
        }

        public void StopScanning()
        {
            try
            {
                if (decodeAssembly.ScanInProgress)
                    decodeAssembly.CancelScanBarcode();
            }
            catch (Exception ex)
            {
                logger.Exception(ex, "StopScanning");
            }
        }

        private void OnDecode(object sender, DecodeAssembly.DecodeEventArgs e)
        {
            if (e.ResultCode == DecodeAssembly.ResultCodes.Success && OnBarcode != null)
                OnBarcode(e.RawData, e.CodeId);
        }

        public void Dispose()
        {
            decodeAssembly.Dispose();
        }
    }
}
