/*
 * Starts the decoder service, keeps the process alive polling ExitMainLoop every 100 ms, then
 * stops the service.
 */
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
namespace ZenroLin.Mobile.DecoderService
{
    class Program
    {
        static DecoderService dc = null;
        static void Main(string[] args)
        {
            Cursor.Current = Cursors.Default;
            dc = new DecoderService();
            while (!dc.ExitMainLoop)
            {
                System.Threading.Thread.Sleep(100);
            }
            dc.Stop();
        }
    }
}
