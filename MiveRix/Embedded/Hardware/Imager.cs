/*
 * Reads the scan engine's description once, from the native decoder library, and exposes it
 * through read-only properties. On Windows CE the constructor first asks for the engine type. It
 * then fills an ImagerSettings block and copies the engine id, rows, columns, bits per pixel and
 * rotation from it. A nonzero return code from either call throws an exception that carries the
 * code. On other platforms no native call is made, so EngineType and EngineId read None and the
 * numeric properties read 0.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

// ReSharper disable CheckNamespace
namespace MiveRix.Embedded.Hardware
// ReSharper restore CheckNamespace
{
    public class Imager
    {
        public enum ExposureSettings
        {
            ExposureMethod = 0x0000,
            TargetValue = 0x0001,
            TargetPercentile = 0x0002,
            TargetAcceptGap = 0x0003,
            MaximumExposure = 0x0004,
            MaximumGain = 0x0005,
            ConformImage = 0x0009,
            ConformAttempts = 0x000A,
            FixedExposure = 0x000E,
            FixedGain = 0x000F,
            FixedFrameRate = 0x0010,
        };

        public enum ExposureModes
        {
            Fixed = 0,
            LANLETIX = 2,
        };

        /// <summary>
        /// The first native call in the constructor writes straight into a field of this type; 0
        /// maps to None, which is also the value the field keeps when that call is skipped.
        /// </summary>
        public enum EngineTypes
        {
            Unknown = -1,
            None = 0,
            Imager = 1,
            Laser = 2,
        };

        /// <summary>
        /// The constructor casts the native integer id to this type without a check, so an id with
        /// no name here, such as 4, is kept as a plain number and not rejected.
        /// </summary>
        public enum EngineIds
        {
            Unknown = -1,
            None = 0,
            Imager4200 = 1,
            LaserSe1200 = 2,
            LaserSe1223 = 3,
            ImagerIt4000 = 5,
            ImagerIt4100 = 6,
            ImagerIt4300 = 7,
            ImagerIt5100 = 8,
            ImagerIt5300 = 9,
            ImagerIt5000Vga = 10,
            ImagerIt5000VgaPsoc = 11,
            ImagerN5603 = 12,
            ImagerN5600 = 13
        };

        /// <summary>
        /// Passed by reference to the native properties call with default sequential layout, so the
        /// order and int width of these fields must match what the library writes.
        /// </summary>
        private struct ImagerSettings
        {
            public int Size;
            public int EngineId;
            public int Rows;
            public int Columns;
            public int BitsPerPixel;
            public int Rotation;
            public int OffsetX;
            public int OffsetY;
            public int DepthY;

            /// <summary>
            /// Sets every field to -1, unlike default construction, which gives zeros.
            /// </summary>
            public ImagerSettings(short l_Required)
            {
                Size = -1;
                EngineId = -1;
                Rows = -1;
                Columns = -1;
                BitsPerPixel = -1;
                Rotation = -1;
                OffsetX = -1;
                OffsetY = -1;
                DepthY = -1;
            }
        };

        [DllImport("Decoder.dll", EntryPoint = "decGetEngineID", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern int hhpdecGetEngineId([In, Out]ref EngineIds EngineId);

        [DllImport("Decoder.dll", EntryPoint = "decGetEngineType", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int hhpdecGetEngineType([In, Out]ref EngineTypes EngineType);

        [DllImport("Decoder.dll", EntryPoint = "decGetImagerProperties", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int hhpdecGetImagerProperties([In, Out] ref ImagerSettings Settings);

        private readonly int m_BitsPerPixel;
        private readonly int m_Columns;
        private readonly EngineIds m_EngineId;
        private readonly EngineTypes m_EngineType;
        private readonly int m_Rotation;
        private readonly int m_Rows;

        public int BitsPerPixel
        {
            get { return m_BitsPerPixel; }
        }

        public int Columns
        {
            get { return m_Columns; }
        }
        
        public EngineIds EngineId
        {
            get { return m_EngineId; }
        }

        public EngineTypes EngineType
        {
            get { return m_EngineType; }
        }

        public int Rotation
        {
            get { return m_Rotation; }
        }

        public int Rows
        {
            get { return m_Rows; }
        }

        internal Imager()
        {
            try
            {
                if (Environment.OSVersion.Platform == PlatformID.WinCE)
                {
                    // If this call fails, the properties call never runs and the exception
                    // propagates out of the constructor.
                    int rc = hhpdecGetEngineType(ref m_EngineType);
                    if (rc != 0)
                        throw new Exception(@"Error Invoking Decoder.decGetEngineType : RC=" + rc);

                    // Default construction zeroes every field before the native call fills the
                    // block.
                    ImagerSettings iSettings = new ImagerSettings();
                    rc = hhpdecGetImagerProperties(ref iSettings);
                    if (rc != 0)
                        throw new Exception(@"Error Invoking Decoder.decGetImagerProperties : RC=" + rc);

                    // Only these five returned fields are kept; for example, a returned EngineId
                    // of 12 becomes ImagerN5603, and the other four values are copied unchanged.
                    m_EngineId = (EngineIds)iSettings.EngineId;
                    m_Rows = iSettings.Rows;
                    m_Columns = iSettings.Columns;
                    m_BitsPerPixel = iSettings.BitsPerPixel;
                    m_Rotation = iSettings.Rotation;
                }
            }
            catch (Exception) { throw; }
        }
    }
}
