// Stand-in for the licence server's DeviceSetup SOAP service (<LicenseServerUrl>/Services/DeviceSetup.asmx),
// with only the member Config.exe calls, GetDependencies, and the plain GET of the files it names.
// Usage: mono DeviceSetupService.exe <root folder> [port, default 8801]
// GetDependencies(deviceDependencyFolder, ...) lists the files in <root>/<deviceDependencyFolder>, each as
// Url "/<deviceDependencyFolder>/<file>", MD5Checksum (upper-case hex) and LastUpdatedDate (the file's time);
// GET <Url> returns the file. It listens on 127.0.0.1 only.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace StandIn.DeviceSetupService
{
    internal static class Program
    {
        private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        private static readonly XNamespace Tempuri = "http://tempuri.org/";

        private static void Main(string[] args)
        {
            var root = Path.GetFullPath(args.Length > 0 ? args[0] : ".");
            var port = args.Length > 1 ? int.Parse(args[1]) : 8801;

            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("DeviceSetup stand-in on http://127.0.0.1:{0}/ serving {1}", port, root);

            while (true)
            {
                var context = listener.GetContext();
                try
                {
                    Answer(context, root);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("{0} {1}: {2}", context.Request.HttpMethod, context.Request.Url.AbsolutePath, ex.Message);
                    // A failure is answered with status 500 and the bare message as plain text,
                    // whereas an ASMX service answers a failed call with a SOAP fault envelope.
                    Send(context.Response, 500, "text/plain", Encoding.UTF8.GetBytes(ex.Message));
                }
            }
        }

        private static void Answer(HttpListenerContext context, string root)
        {
            var request = context.Request;
            var path = Uri.UnescapeDataString(request.Url.AbsolutePath);
            Console.WriteLine("{0} {1}", request.HttpMethod, path);

            if (request.HttpMethod == "POST" && path.EndsWith("/Services/DeviceSetup.asmx", StringComparison.OrdinalIgnoreCase))
            {
                XDocument envelope;
                using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                {
                    envelope = XDocument.Load(reader);
                }

                var call = envelope.Root.Element(Soap + "Body").Elements().First();
                if (call.Name != Tempuri + "GetDependencies")
                {
                    throw new NotSupportedException("Only GetDependencies is served: " + call.Name.LocalName);
                }

                var body = GetDependencies(root, (string)call.Element(Tempuri + "deviceDependencyFolder"));
                var reply = new XDocument(new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap),
                    new XElement(Soap + "Body", new XElement(Tempuri + "GetDependenciesResponse",
                        new XElement(Tempuri + "GetDependenciesResult", body)))));
                Send(context.Response, 200, "text/xml; charset=utf-8", Encoding.UTF8.GetBytes(reply.ToString(SaveOptions.DisableFormatting)));
            }
            else if (request.HttpMethod == "GET" && File.Exists(Path.Combine(root, path.TrimStart('/'))))
            {
                Send(context.Response, 200, "application/octet-stream", File.ReadAllBytes(Path.Combine(root, path.TrimStart('/'))));
            }
            else
            {
                Send(context.Response, 404, "text/plain", Encoding.UTF8.GetBytes("Not found: " + path));
            }
        }

        private static XElement[] GetDependencies(string root, string folder)
        {
            var relative = (folder ?? "").Replace('\\', '/').Trim('/');
            var dir = Path.Combine(root, relative);
            if (!Directory.Exists(dir))
            {
                return new XElement[0];
            }

            return Directory.GetFiles(dir).OrderBy(f => f).Select(f => new XElement(Tempuri + "Dependency",
                new XElement(Tempuri + "Url", (relative.Length > 0 ? "/" + relative : "") + "/" + Path.GetFileName(f)),
                new XElement(Tempuri + "LastUpdatedDate", XmlConvert.ToString(File.GetLastWriteTimeUtc(f), XmlDateTimeSerializationMode.Utc)),
                new XElement(Tempuri + "MD5Checksum", Md5(f)))).ToArray();
        }

        private static string Md5(string file)
        {
            using (var md5 = MD5.Create())
            using (var stream = File.OpenRead(file))
            {
                return string.Concat(md5.ComputeHash(stream).Select(b => b.ToString("X2")));
            }
        }

        private static void Send(HttpListenerResponse response, int status, string contentType, byte[] body)
        {
            response.StatusCode = status;
            response.ContentType = contentType;
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
            response.Close();
        }
    }
}
