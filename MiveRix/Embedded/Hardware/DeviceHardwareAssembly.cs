using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
// ReSharper disable CheckNamespace
// ReSharper disable InconsistentNaming
// ReSharper disable MemberCanBePrivate.Global
namespace MiveRix.Embedded.Hardware
{
    /// <summary>
    /// Owns the decoder connection for its lifetime; dispose it so the engine is disconnected.
    /// </summary>
    public class DeviceHardwareAssembly : IDisposable
    {
        public Sound Sound;
        public Device Device;
        private bool disposed;
        private bool connected;

        [DllImport("Decoder.dll", EntryPoint = "decConnect", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int hhpdecConnect();

        [DllImport("Decoder.dll", EntryPoint = "decDisconnect", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int lanletixDisconnect();
        
        public DeviceHardwareAssembly()
        {
            try
            {
                // Off Windows CE the instance is left with Device and Sound both null and no
                // decoder connection.
                if (Environment.OSVersion.Platform == PlatformID.WinCE)
                {
                    try
                    {
                        Device = new Device();
                        Sound = new Sound(@"MiveRix.Embedded.Hardware", @"Success.wav", @"Failure.wav");

                        // Connect runs after Device and Sound are built, so a failing connect
                        // still throws out of the constructor with those already created.
                        int rc = hhpdecConnect();
                        if (rc != 0)
                            throw new Exception(@"Error Invoking Decoder.decConnect : RC=" + rc);
                        connected = true;
                    }
                    catch (PlatformNotSupportedException)
                    {
                        Sound = new Sound();                        
                    }
                }
            }
            catch (PlatformNotSupportedException)
            {
                Sound = new Sound();
            }
        }

        public void Dispose() 
        { 
            Dispose(true);
            //Disconnect decoding dll engine, once, and only if the constructor connected it.
            if (connected)
                lanletixDisconnect();
            connected = false;
            // Use SupressFinalize in case a subclass 
            // of this type implements a finalizer. 
            GC.SuppressFinalize(this); 
        }

        protected virtual void Dispose(bool disposing) 
        { 
            // If you need thread safety, use a lock around these  
            // operations, as well as in your methods that use the resource. 
            if (!disposed)
            {
            } 
            
            // Indicate that the instance has been disposed.
            disposed = true; 
        } 
    }
}
