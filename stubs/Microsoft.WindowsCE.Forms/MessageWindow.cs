// Stand-in for Microsoft.WindowsCE.Forms.MessageWindow of the .NET Compact Framework: a hidden
// window whose messages go to WndProc. The window lives in the coredll stand-in (CreateWindowExW);
// a pump thread reads its queue (GetMessageW) and hands each message to WndProc, on the
// creating thread's SynchronizationContext when it has one (a forms UI thread).
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace Microsoft.WindowsCE.Forms
{
    public class MessageWindow : IDisposable
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct MSG
        {
            public IntPtr hwnd;
            public uint message;
            public IntPtr wParam;
            public IntPtr lParam;
            public uint time;
            public int x;
            public int y;
        }

        [DllImport("coredll.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr CreateWindowExW(uint exStyle, string className, string windowName, uint style,
            int x, int y, int width, int height, IntPtr parent, IntPtr menu, IntPtr instance, IntPtr param);

        [DllImport("coredll.dll")]
        private static extern int GetMessageW(out MSG msg, IntPtr hwnd, uint min, uint max);

        [DllImport("coredll.dll")]
        private static extern bool DestroyWindow(IntPtr hwnd);

        private IntPtr hwnd;
        private readonly SynchronizationContext context;

        public MessageWindow()
        {
            hwnd = CreateWindowExW(0, "#NETCF_AGL_MSGWND_", "", 0, 0, 0, 0, 0, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
            context = SynchronizationContext.Current;
            // Mono waits at exit for the pump blocked in GetMessageW: destroying the window ends it.
            AppDomain.CurrentDomain.ProcessExit += delegate { Dispose(); };
            Thread pump = new Thread(Pump);
            pump.IsBackground = true;
            pump.Start();
        }

        public IntPtr Hwnd
        {
            get { return hwnd; }
        }

        private void Pump()
        {
            MSG msg;
            IntPtr own = hwnd;
            while (GetMessageW(out msg, own, 0, 0) > 0)
            {
                Message m = Message.Create(msg.hwnd, (int)msg.message, msg.wParam, msg.lParam);
                if (context != null)
                    context.Post(delegate { WndProc(ref m); }, null);
                else
                    WndProc(ref m);
            }
        }

        protected virtual void WndProc(ref Message m)
        {
        }

        public void Dispose()
        {
            if (hwnd != IntPtr.Zero)
            {
                DestroyWindow(hwnd);
                hwnd = IntPtr.Zero;
            }
            GC.SuppressFinalize(this);
        }
    }
}
