/*
 * Tests IrdaPrint with its surroundings set through three environment variables before each test.
 * HHPIRDA_DEVICE describes the one device in range (id 77, name LabelPrinter, service IrLPT),
 * HHPIRDA_OUTPUT names the file that receives everything sent, and HHPIRDA_REPLIES holds command,
 * tab and reply lines. The tests cover the instance path (Open, EnumIrDADevices, ConnectDevice,
 * Send, Close), ConnectPrinter with ClosePrinter, the static print and request helpers, socket
 * release on Dispose and after requests, and the exceptions raised for failures and bad arguments.
 * The variables are process-wide, so they are cleared in Dispose.
 */
using System;
using System.IO;
using System.Text;
using MiveRix.Embedded.Printing;
using Xunit;

namespace ZenroLin.Mobile.Tests
{
    // IrdaPrint over the hhpirda stand-in: one printer in range, what is sent lands in HHPIRDA_OUTPUT,
    // requests are answered from the HHPIRDA_REPLIES file.
    public class Issue6_PrintingTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "issue6-irda-" + Guid.NewGuid().ToString("N"));
        private readonly string output;
        private readonly string replies;

        public Issue6_PrintingTests()
        {
            Directory.CreateDirectory(dir);
            output = Path.Combine(dir, "printer.out");
            replies = Path.Combine(dir, "replies.txt");
            // Both files sit in the per-test directory, so output from one test cannot be read by
            // another.
            Environment.SetEnvironmentVariable("HHPIRDA_OUTPUT", output);
            Environment.SetEnvironmentVariable("HHPIRDA_REPLIES", replies);
            Environment.SetEnvironmentVariable("HHPIRDA_DEVICE", "77:LabelPrinter:IrLPT");
        }

        public void Dispose()
        {
            // Setting a variable to null removes it from the process environment.
            Environment.SetEnvironmentVariable("HHPIRDA_OUTPUT", null);
            Environment.SetEnvironmentVariable("HHPIRDA_REPLIES", null);
            Environment.SetEnvironmentVariable("HHPIRDA_DEVICE", null);
            Directory.Delete(dir, true);
        }

        private string Printed()
        {
            // Read as ASCII to match the bytes the tests send.
            return File.ReadAllText(output, Encoding.ASCII);
        }

        [Fact]
        public void EnumIrDADevices_lists_the_printer_in_range_with_its_name_id_and_service()
        {
            IrdaPrint irda = new IrdaPrint();
            irda.Open();
            try
            {
                // Up to three devices are requested and exactly one is found.
                Assert.Equal(1, irda.EnumIrDADevices(3));
                Assert.Equal("LabelPrinter", irda.GetIrDADeviceName(0));
                Assert.Equal(77, irda.GetIrDADeviceID(0));
                Assert.Equal(IrdaPrint.IRDA_SERVICE_LPT, irda.GetIrDAServiceName(0));
                // Index 1 is past the one-entry list.
                Assert.Throws<ArgumentOutOfRangeException>(() => irda.GetIrDADeviceName(1));
            }
            finally
            {
                irda.Close();
            }
        }

        [Fact]
        public void Connected_device_receives_bytes_text_and_file_in_order()
        {
            string file = Path.Combine(dir, "label.txt");
            File.WriteAllText(file, "FILE\n");
            IrdaPrint irda = new IrdaPrint();
            irda.Open();
            irda.EnumIrDADevices(1);
            irda.ConnectDevice(0, IrdaPrint.IRDA_SERVICE_LPT);
            irda.SetIrDAOption(IrdaPrint.Mode.IrLpt);
            // The count of 2 sends only "AB" out of the four bytes.
            irda.Send(new byte[] { (byte)'A', (byte)'B', (byte)'C', (byte)'D' }, 2);
            irda.Send("text\n");
            irda.SendFile(file);
            irda.Close();

            // Bytes, text and file contents arrive one after another in call order.
            Assert.Equal("ABtext\nFILE\n", Printed());
        }

        [Fact]
        public void ConnectPrinter_sends_to_the_printer_and_ClosePrinter_closes_once()
        {
            IrdaPrint irda = new IrdaPrint();
            // ConnectPrinter works without a prior Open call.
            irda.ConnectPrinter(2, IrdaPrint.Service.IrLpt);
            irda.Send("^XA^FDhello^XZ");
            irda.ClosePrinter();
            // A second ClosePrinter raises nothing.
            irda.ClosePrinter();

            Assert.Equal("^XA^FDhello^XZ", Printed());
            // The handle is cleared: sending now fails at the port.
            IrdaException e = Assert.Throws<IrdaException>(() => irda.Send("more"));
            // Once closed, a send fails with SendError instead of reopening the connection.
            Assert.Equal(IrdaPrint.ResultCodes.SendError, e.ResultCode);
        }

        [Fact]
        public void PrintText_and_PrintFile_print_through_their_own_connection()
        {
            string file = Path.Combine(dir, "receipt.txt");
            File.WriteAllText(file, "receipt line\r\n");
            // Each static call opens and closes its own connection; the outputs append in call
            // order, and the Query service prints as well.
            IrdaPrint.PrintText("Total 12.50\r\n", 1, IrdaPrint.Service.IrLpt);
            IrdaPrint.PrintFile(file, 1, IrdaPrint.Service.Query);

            Assert.Equal("Total 12.50\r\nreceipt line\r\n", Printed());
        }

        [Fact]
        public void RequestStringData_and_RequestByteData_return_the_reply_to_the_command()
        {
            // Each reply line is a command, a tab and the reply. The second line's command is 'B'
            // followed by byte 1, and EMPTY has an empty reply.
            File.WriteAllText(replies, "STATUS?\tREADY 42\nB\u0001\tbin\nEMPTY\t\n");

            Assert.Equal("READY 42", IrdaPrint.RequestStringData("STATUS?", 1, 100, 100, IrdaPrint.Service.IrLpt));
            // Length 7 covers all of "STATUS?".
            Assert.Equal("READY 42", IrdaPrint.RequestStringData(Encoding.ASCII.GetBytes("STATUS?"), 7, 1, 100, 100, IrdaPrint.Service.IrLpt));
            Assert.Equal(Encoding.ASCII.GetBytes("READY 42"), IrdaPrint.RequestByteData("STATUS?", 1, 100, 100, IrdaPrint.Service.IrLpt));
            // Length 2 sends only 'B' and 1; the trailing 9 is left out, so the command matches
            // the second reply line.
            Assert.Equal(Encoding.ASCII.GetBytes("bin"), IrdaPrint.RequestByteData(new byte[] { (byte)'B', 1, 9 }, 2, 1, 100, 100, IrdaPrint.Service.IrLpt));
            // An empty reply gives "" for a string request and null for a byte request.
            Assert.Equal(string.Empty, IrdaPrint.RequestStringData("EMPTY", 1, 100, 100, IrdaPrint.Service.IrLpt));
            Assert.Null(IrdaPrint.RequestByteData("EMPTY", 1, 100, 100, IrdaPrint.Service.IrLpt));
            // A command the far side does not answer times out.
            IrdaException e = Assert.Throws<IrdaException>(() => IrdaPrint.RequestStringData("UNKNOWN", 1, 100, 100, IrdaPrint.Service.IrLpt));
            Assert.Equal(IrdaPrint.ResultCodes.TimeOut, e.ResultCode);
        }

        // The port has a fixed number of sockets, so each handle left open takes one for good.
        [Fact]
        public void Dispose_closes_the_socket_that_Open_or_ConnectPrinter_opened()
        {
            // Twenty rounds dispose 40 handles; the final PrintText succeeds only if every Dispose
            // gave its socket back.
            for (int i = 0; i < 20; i++)
            {
                using (IrdaPrint irda = new IrdaPrint())
                    irda.Open();
                using (IrdaPrint irda = new IrdaPrint())
                    irda.ConnectPrinter(1, IrdaPrint.Service.IrLpt);
            }
            IrdaPrint.PrintText("after", 1, IrdaPrint.Service.IrLpt);
            Assert.Equal("after", Printed());
        }

        [Fact]
        public void Requests_close_their_connection_after_an_empty_reply_or_a_failed_receive()
        {
            File.WriteAllText(replies, "EMPTY\t\n");
            // Each of the four request forms is run twenty times on an empty reply and on a
            // timeout, 160 connections in all, so any path that keeps its socket open makes a
            // later call fail.
            Func<string, object>[] requests =
            {
                c => IrdaPrint.RequestStringData(c, 1, 100, 100, IrdaPrint.Service.IrLpt),
                c => IrdaPrint.RequestStringData(Encoding.ASCII.GetBytes(c), c.Length, 1, 100, 100, IrdaPrint.Service.IrLpt),
                c => IrdaPrint.RequestByteData(c, 1, 100, 100, IrdaPrint.Service.IrLpt),
                c => IrdaPrint.RequestByteData(Encoding.ASCII.GetBytes(c), c.Length, 1, 100, 100, IrdaPrint.Service.IrLpt),
            };
            for (int i = 0; i < 20; i++)
                foreach (Func<string, object> request in requests)
                {
                    request("EMPTY");
                    Assert.Equal(IrdaPrint.ResultCodes.TimeOut, Assert.Throws<IrdaException>(() => request("UNKNOWN")).ResultCode);
                }
        }

        [Fact]
        public void No_device_in_range_raises_IrdaException_with_the_failing_code()
        {
            IrdaPrint irda = new IrdaPrint();
            irda.Open();
            Assert.Equal(1, irda.EnumIrDADevices(1));
            // The first enumeration found the device; with "none" the next one finds nothing.
            Environment.SetEnvironmentVariable("HHPIRDA_DEVICE", "none");

            IrdaException e = Assert.Throws<IrdaException>(() => irda.EnumIrDADevices(1));
            Assert.Equal(IrdaPrint.ResultCodes.EnumDevicesError, e.ResultCode);
            // The message is "RC=" followed by the result code's name.
            Assert.Equal("RC=EnumDevicesError", e.Message);
            // The failed enumeration empties the list.
            Assert.Throws<ArgumentException>(() => irda.ConnectDevice(0, IrdaPrint.IRDA_SERVICE_LPT));
            irda.Close();

            // With nothing in range, PrintText and RequestByteData fail with ConnectError, while
            // ConnectPrinter on a new instance fails with CreateSocketError.
            Assert.Equal(IrdaPrint.ResultCodes.ConnectError,
                Assert.Throws<IrdaException>(() => IrdaPrint.PrintText("x", 1, IrdaPrint.Service.IrLpt)).ResultCode);
            Assert.Equal(IrdaPrint.ResultCodes.CreateSocketError,
                Assert.Throws<IrdaException>(() => new IrdaPrint().ConnectPrinter(1, IrdaPrint.Service.IrLpt)).ResultCode);
            Assert.Equal(IrdaPrint.ResultCodes.ConnectError,
                Assert.Throws<IrdaException>(() => IrdaPrint.RequestByteData("STATUS?", 1, 100, 100, IrdaPrint.Service.IrLpt)).ResultCode);
            // No output file exists, so none of the failing calls wrote anything.
            Assert.False(File.Exists(output));
        }

        [Fact]
        public void Bad_arguments_are_refused_before_anything_is_sent()
        {
            // A missing file, empty text, a zero length, a zero send count and ConnectDevice with
            // no enumeration are each refused with an argument or file exception.
            Assert.Throws<FileNotFoundException>(() => IrdaPrint.PrintFile(Path.Combine(dir, "missing.txt"), 1, IrdaPrint.Service.IrLpt));
            Assert.Throws<ArgumentException>(() => IrdaPrint.PrintText(string.Empty, 1, IrdaPrint.Service.IrLpt));
            Assert.Throws<ArgumentException>(() => IrdaPrint.RequestStringData(new byte[] { 1 }, 0, 1, 100, 100, IrdaPrint.Service.IrLpt));
            IrdaPrint irda = new IrdaPrint();
            Assert.Throws<ArgumentException>(() => irda.Send(new byte[] { 1 }, 0));
            Assert.Throws<ArgumentException>(() => irda.ConnectDevice(0, IrdaPrint.IRDA_SERVICE_LPT));
            // The output file was never created, so every refusal came before anything was sent.
            Assert.False(File.Exists(output));
        }
    }
}
