// Stand-in for a fingerprint reader device, a plug-in of AlriLor.FingerprintManager: the finger
// is a BMP file, its path in the environment variable FINGERPRINT_IMAGE. StartScanning waits
// for that file up to TimeoutInSeconds; once it is there, its bytes, width and height go to
// OnFingerprintScanned. No file by the timeout, or a file that is not a BMP: OnTimeoutOrFail.
namespace FileFingerprintReader
{
    using System;
    using System.IO;
    using System.Threading;
    using AlriLor.EF;
    using AlriLor.FingerprintManager;

    [Export(typeof(IFingerprintReaderDiscovery))]
    public class FileFingerprintReaderDiscovery : IFingerprintReaderDiscovery
    {
        public Type ImportedType
        {
            get { return typeof(FileFingerprintReader); }
        }
    }

    public class FileFingerprintReader : IFingerprintReader
    {
        int scan;

        public uint TimeoutInSeconds { get; set; }

        public bool KeepPowered { get; set; }

        public Action<byte[], int, int> OnFingerprintScanned { get; set; }

        public Action OnTimeoutOrFail { get; set; }

        public string Information
        {
            get { return "File fingerprint reader"; }
        }

        public bool StartScanning()
        {
            int thisScan = Interlocked.Increment(ref scan);
            string path = Environment.GetEnvironmentVariable("FINGERPRINT_IMAGE");
            DateTime end = DateTime.Now.AddSeconds(TimeoutInSeconds);
            new Thread(() => Scan(thisScan, path, end)) { IsBackground = true }.Start();
            return true;
        }

        public bool StopScanning()
        {
            Interlocked.Increment(ref scan);
            return true;
        }

        void Scan(int thisScan, string path, DateTime end)
        {
            while (Volatile.Read(ref scan) == thisScan)
            {
                if (!String.IsNullOrEmpty(path) && File.Exists(path))
                {
                    byte[] image = null;
                    try
                    {
                        image = File.ReadAllBytes(path);
                    }
                    catch (IOException)
                    {
                    }
                    // A BMP: "BM", then the width at byte 18 and the height at byte 22 (negative
                    // when the rows run top-down).
                    if (image != null && image.Length > 26 && image[0] == 'B' && image[1] == 'M')
                        Deliver(thisScan, () => OnFingerprintScanned?.Invoke(image, BitConverter.ToInt32(image, 18), Math.Abs(BitConverter.ToInt32(image, 22))));
                    else
                        Deliver(thisScan, () => OnTimeoutOrFail?.Invoke());
                    return;
                }
                if (DateTime.Now >= end)
                {
                    Deliver(thisScan, () => OnTimeoutOrFail?.Invoke());
                    return;
                }
                Thread.Sleep(100);
            }
        }

        void Deliver(int thisScan, Action callback)
        {
            if (Volatile.Read(ref scan) != thisScan)
                return;
            try
            {
                callback();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("FileFingerprintReader: callback failed: {0}", ex);
            }
        }
    }
}
