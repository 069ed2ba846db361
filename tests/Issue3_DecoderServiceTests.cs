/*
 * Tests the decoder program and its client together. Most tests go through OIDecoderClient and the
 * running program, while the SAIDDecoder and barcode tests call the decoding and packet types in
 * process. xUnit builds one instance per test, so Dispose runs after every test: it asks whatever
 * program is running for its process id and kills it. The first test relies on that when it
 * asserts that ProcessGetId fails before ServiceRun. Two tests use port 8091 directly: one sends a
 * hand-built request frame, and one holds the port so the program's first bind fails.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using AlriLor.Peripherals;
using Xunit;
using ZenroLin.Mobile.DecoderService.Client;
using ZenroLin.Mobile.DecoderService.Types;

namespace ZenroLin.Mobile.Tests
{
    /// <summary>
    /// The decoder program (018) as its client (019) uses it: ServiceRun starts the real
    /// ZenroLin.Mobile.DecoderService.exe from bin/, which each test ends again by its process id.
    /// </summary>
    public class Issue3_DecoderServiceTests : IDisposable
    {
        public void Dispose()
        {
            // ProcessGetId returns false when no program answers, and then there is nothing to
            // end; otherwise the program is killed and given up to 10 seconds to exit.
            int pid;
            if (!new OIDecoderClient().ProcessGetId(out pid))
                return;
            using (var p = Process.GetProcessById(pid))
            {
                p.Kill();
                p.WaitForExit(10000);
            }
        }

        static byte[] Ascii(string s)
        {
            return Encoding.ASCII.GetBytes(s);
        }

        [Fact]
        public void ServiceRun_starts_the_program_and_a_second_call_finds_it()
        {
            int none;
            // This holds only because the previous test's Dispose killed any program it left
            // running.
            Assert.False(new OIDecoderClient().ProcessGetId(out none));

            Assert.True(OIDecoderClient.ServiceRun());
            int pid;
            Assert.True(new OIDecoderClient().ProcessGetId(out pid));
            // On Linux, /proc/<pid>/cmdline holds the process's command line, so this proves the
            // id belongs to the decoder program.
            Assert.Contains("ZenroLin.Mobile.DecoderService.exe", File.ReadAllText("/proc/" + pid + "/cmdline"));

            // A second ServiceRun still succeeds but starts nothing new: the id asked for
            // afterwards is the same.
            Assert.True(OIDecoderClient.ServiceRun());
            int again;
            Assert.True(new OIDecoderClient().ProcessGetId(out again));
            Assert.Equal(pid, again);
        }

        [Fact]
        public void SaDlVlDecode_returns_the_SA_ID_and_refuses_a_wrong_check_digit()
        {
            using (var client = new OIDecoderClient())
            {
                OICredBase cred;
                // Thirteen ASCII digits are decoded as a South African ID number. 850615 is the
                // birth date, 0123 is below 5000 and so female, and the 0 after it marks a
                // citizen.
                Assert.True(client.SaDlVlDecode(Ascii("8506150123089"), out cred));
                var id = Assert.IsType<OISAID>(cred);
                Assert.Equal("8506150123089", id.IdNumber);
                Assert.Equal(new DateTime(1985, 6, 15), id.Dob);
                Assert.Equal(Gender.Female, id.Gender);
                Assert.Equal("Yes", id.SACitizen);
                // This counts whole years since the birth date, one fewer before this year's 15
                // June; the range below also accepts one fewer than that.
                int years = DateTime.Now.Year - 1985 - (DateTime.Now < new DateTime(DateTime.Now.Year, 6, 15) ? 1 : 0);
                Assert.InRange(int.Parse(id.Age.Split(' ')[0]), years - 1, years);
                Assert.Equal("ID ZA", id.DocumentType);

                // Only the last digit differs, so the check digit no longer matches, and a refused
                // decode leaves cred null.
                Assert.False(client.SaDlVlDecode(Ascii("8506150123088"), out cred));
                Assert.Null(cred);
            }
        }

        [Fact]
        public void AnprDecode_reaches_the_program_and_small_inputs_are_refused()
        {
            using (var client = new OIDecoderClient())
            {
                // No engine here: the program replies with an empty plate list.
                OIPlates plates;
                Assert.True(client.AnprDecode(new byte[100], out plates));
                Assert.NotNull(plates);
                Assert.Empty(plates.Plates);

                // 100 bytes get a reply and 99 are refused, so 100 is the smallest input accepted;
                // a refused call leaves plates null.
                Assert.False(client.AnprDecode(new byte[99], out plates));
                Assert.Null(plates);
            }
        }

        [Fact]
        public void SAIDDecoder_rules_gender_century_citizenship_and_bad_input()
        {
            Func<string, SAIDDecoder.SAIDNumberInfo> decode = s =>
            {
                var d = new SAIDDecoder.SAIDDecoder() { Payload = Ascii(s) };
                DecodedPayload p;
                Dictionary<string, object> bins;
                return d.Decode(out p, out bins) ? (SAIDDecoder.SAIDNumberInfo)p : null;
            };

            // The sequence 4999 reads as female and 5000 as male, and the digit after it gives
            // "Yes" for 0 and "No" for 1. Years 00 and 99 are read as 2000 and 1999.
            var female = decode("0001014999088");
            Assert.Equal(Gender.Female, female.Gender);
            Assert.Equal(new DateTime(2000, 1, 1), female.Dob);
            Assert.Equal("Yes", female.SACitizen);

            var male = decode("9912315000189");
            Assert.Equal(Gender.Male, male.Gender);
            Assert.Equal(new DateTime(1999, 12, 31), male.Dob);
            Assert.Equal("No", male.SACitizen);

            // Month 13 is no date, so Decode fails and the lambda returns null; twelve and
            // fourteen digits are refused the same way.
            Assert.Null(decode("8013015009082"));
            Assert.Null(decode("850615012308"));
            Assert.Null(decode("85061501230890"));
        }

        [Fact]
        public void Barcode_reply_carries_licence_credentials_through_xml()
        {
            var reply = new OIDecodePacketBarcode()
            {
                Credential = new OISADL() { PersonIdentifier = "8506150123089", DL_LicenceType = "B" }
            };
            var ms = new MemoryStream();
            // The reply is serialized by its runtime type, so ParsePacket must rebuild that type
            // from PacketType for the cast to succeed.
            new XmlSerializer(reply.GetType()).Serialize(ms, reply);

            var parsed = (OIDecodePacketBarcode)OIPacketHelper.ParsePacket(reply.PacketType, ms.ToArray());
            var dl = Assert.IsType<OISADL>(parsed.Credential);
            Assert.Equal("8506150123089", dl.PersonIdentifier);
            Assert.Equal("B", dl.DL_LicenceType);
        }

        [Fact]
        public void A_request_sent_a_moment_after_connecting_is_answered()
        {
            Assert.True(OIDecoderClient.ServiceRun());
            var ms = new MemoryStream();
            new XmlSerializer(typeof(OIDecoderPacketProcessId)).Serialize(ms, new OIDecoderPacketProcessId());
            // The frame is a 10-byte header followed by the XML. OIRQ fills bytes 0 to 3, the
            // packet type goes in byte 4, byte 5 stays zero, and bytes 6 to 9 hold the XML length
            // as a machine-order int. A 120-byte body gives a 130-byte frame.
            byte[] xml = ms.ToArray(), frame = new byte[10 + xml.Length];
            Ascii("OIRQ").CopyTo(frame, 0);
            frame[4] = (byte)IOPacketType.DecoderProcessId;
            BitConverter.GetBytes(xml.Length).CopyTo(frame, 6);
            xml.CopyTo(frame, 10);
            using (var tcp = new System.Net.Sockets.TcpClient("127.0.0.1", 8091))
            {
                // This pause between connecting and sending is what the test checks: the program
                // must still answer a request that arrives after the connection.
                System.Threading.Thread.Sleep(200);
                tcp.Client.Send(frame);
                tcp.Client.ReceiveTimeout = 10000;
                var reply = new byte[4];
                Assert.Equal(4, tcp.Client.Receive(reply));
                Assert.Equal("OIRE", Encoding.ASCII.GetString(reply));
            }
        }

        [Fact]
        public void The_program_accepts_clients_once_its_port_is_freed()
        {
            // Holding 8091 on loopback makes the program's bind fail, which it reports as a
            // SocketException on standard error; the handler below waits for that.
            var blocker = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 8091);
            blocker.Start();
            var bindFailed = new System.Threading.ManualResetEvent(false);
            var info = new ProcessStartInfo("mono", "\"" + Path.Combine(Issue2Programs.Bin, "ZenroLin.Mobile.DecoderService.exe") + "\"")
                       { UseShellExecute = false, RedirectStandardError = true, WorkingDirectory = Issue2Programs.Bin };
            using (var p = Process.Start(info))
            {
                p.ErrorDataReceived += (o, e) => { if (e.Data != null && e.Data.Contains("SocketException")) bindFailed.Set(); };
                p.BeginErrorReadLine();
                try
                {
                    Assert.True(bindFailed.WaitOne(30000));
                    blocker.Stop();
                    // After the port is freed, the program gets a second to bind it, and the id it
                    // then reports must be that of the process started here.
                    System.Threading.Thread.Sleep(1000);
                    int pid;
                    Assert.True(new OIDecoderClient().ProcessGetId(out pid));
                    Assert.Equal(p.Id, pid);
                }
                finally
                {
                    blocker.Stop();
                    p.Kill();
                    p.WaitForExit(10000);
                }
            }
        }
    }
}
