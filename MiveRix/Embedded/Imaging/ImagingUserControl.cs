using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Runtime.InteropServices;
using MiveRix.Embedded.Utility;
using System.Reflection ;
using System.ComponentModel ;
[assembly: Guid("05D1AC67-E75C-4cdd-AB02-AFFC9ACE2432")]
namespace MiveRix.Embedded.Imaging
{
	/// <summary>
	/// .NET compact framework user control for the imaging assembly (MinimagHH.dll) for device DC50.
	/// </summary>
	public class ImagingUserControl : System.Windows.Forms.Control
	{
		#region Declaration Section

		/// <summary>
		/// Image rectangle representing Zoom In/Out scaled rectangle size.
		/// </summary>
		private Rectangle srcRect = new Rectangle();

		/// <summary>
		/// The x,y co-ordinates at the center of the scaled rectangle, 
		/// changed by using the scrollbar controls.
		/// </summary>
		private Point pointOfFocus = new Point(0, 0);

		/// <summary>
		/// Previous size of the control.
		/// </summary>
		private Size mOldSize = new System.Drawing.Size(0, 0);

		/// <summary>
		/// Image loaded from file.
		/// </summary>
		private System.Drawing.Image mImage;

		/// <summary>
		/// Full size image buffer.
		/// </summary>
		private System.Drawing.Image mFullImage;

		/// <summary>
		/// Component designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// ImageEvent event delegate definition.
		/// </summary>
		/// <param name="sender">Object that initiated the event.</param>
		/// <param name="e">ImageAssembly.ImageEventArgs describing the event to handle.</param>
		public delegate void ImageEventHandler(object sender, ImageAssembly.ImageEventArgs e);

		/// <summary>
		/// ImageEvent event declaration.
		/// </summary>
		public event ImageEventHandler ImageEvent;

		/// <summary>
		/// PreviewEvent event delegate definition.
		/// </summary>
		/// <param name="sender">Object that initiated the event.</param>
		/// <param name="e">ImageAssembly.ImageEventArgs describing the event to handle.</param>
		public delegate void PreviewEventHandler(object sender, ImageAssembly.ImageEventArgs e);

		/// <summary>
		/// PreviewEvent event declaration.
		/// </summary>
		public event PreviewEventHandler PreviewEvent;

		/// <summary>
		/// Virtual event method for ImageEvent event.
		/// </summary>
		/// <param name="e">Event arguments.</param>
		protected virtual void OnImageEvent(ImageAssembly.ImageEventArgs e)
		{
			if (ImageEvent != null)
				ImageEvent(this, e);
		}

		/// <summary>
		/// Virtual event method for PreviewEvent event.
		/// </summary>
		/// <param name="e">Event arguments.</param>
		protected virtual void OnPreviewEvent(ImageAssembly.ImageEventArgs e)
		{
			if (PreviewEvent != null)
				PreviewEvent(this, e);
		}

		#endregion

		#region Design

		/// <summary>
		/// Component designer-generated code.
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// ImagingUserControl
			// 
			this.Size = new System.Drawing.Size(171, 175);
			this.ResumeLayout(false);
		}

		#endregion

		#region Properties

		/// <summary>
		/// Image.
		/// </summary>
		private System.Drawing.Image Image
		{ 
			get
			{
				return mImage;
			}
			set
			{
				// The previous image is disposed before the new one is stored. The control owns
				// whatever is assigned, and assigning the instance already held disposes it.
				if (mImage != null)
					mImage.Dispose();

				mImage = value;

				// Refresh paints synchronously, so the new image is on screen before the setter
				// returns.
				Refresh();
			}
		} 

		/// <summary>
		/// Full size image.
		/// </summary>
		private System.Drawing.Image FullImage
		{ 
			get
			{
				return mFullImage;
			}
			set
			{
				// Same ownership rule as Image, but with no repaint. Callers invalidate when they
				// need one.
				if(mFullImage != null) 
					mFullImage.Dispose();
				mFullImage = value;
			}
		} 

		/// <summary>
		/// Determines whether automatic image capturing is taking place.
		/// </summary>
		private bool Capturing 
		{ 
			get 
			{ 
				return mCapturing; 
			} 
			set 
			{ 
				mCapturing = value; 
				// The flag and the timer are kept in step. While capturing, every tick requests a
				// preview frame.
				oCaptureTimer.Enabled = mCapturing; 
			} 
		} 
		private bool mCapturing = false; 

		/// <summary>
		/// Previous size of the control.
		/// </summary>
		private Size OldSize 
		{ 
			get 
			{ 
				return mOldSize; 
			} 
			set 
			{ 
				mOldSize = value;
			} 
		} 

		/// <summary>
		/// Used by user control AutoCapture property to determine zooming (trackbar) capabilities.
		/// </summary>
		private bool SilentZoom 
		{ 
			get 
			{ 
				return mSilentZoom;
			} 
			set 
			{ 
				mSilentZoom = value;
			} 
		} 
		private bool mSilentZoom = false;

		/// <summary>
		/// Maintains the aspect ratio of the control when resized.
		/// </summary>
		public bool AspectRatio 
		{ 
			get 
			{ 
				return mAspectRatio; 
			} 
			set 
			{
				mAspectRatio = value;

				// On desktop, the ratio is applied immediately by running the resize handler
				// directly. On Windows CE it only takes effect on the next resize.
				if((Environment.OSVersion.Platform != PlatformID.WinCE) && (AspectRatio == true))
					ImagingUserControl_Resize(this, null);
			}
		}

		/// <summary>
		/// Automatic imaging capturing.
		/// </summary>
		public bool AutoCapture
		{
			get
			{
				return Capturing;
			}
			set
			{
                // Scrollbars, trackbar and device calls are only touched on Windows CE. Elsewhere
                // only the flag changes, which still switches the timer.
                if (Environment.OSVersion.Platform == PlatformID.WinCE)
                {
                    // Turning auto capture on twice is an error. Turning it off while it is
                    // already off only re-enables the controls.
                    if ((Capturing == true) && (value == true))
                        throw new System.Exception("Device is already capturing images.");

                    if (value == true)
                    {
                        if (EnableScrollbars == true)
                        {
                            oHscroll.Value = oHscroll.Minimum;
                            oVscroll.Value = oVscroll.Minimum;
                            oHscroll.Enabled = false;
                            oVscroll.Enabled = false;
                        }

                        if ((EnableZoom == true) || (SilentZoom == true))
                        {
                            // Magnification.Out is 1, which equals the trackbar Minimum, so this
                            // means fully zoomed out rather than a zoom step.
                            oTrackbar.Value = (int)Magnification.Out;
                            oTrackbar.Enabled = false;
                        }
                    }
                    else
                    {
                        if (EnableScrollbars == true)
                        {
                            oHscroll.Enabled = true;
                            oVscroll.Enabled = true;
                        }

                        if ((EnableZoom == true) || (SilentZoom == true))
                            oTrackbar.Enabled = true;

                        // The stop sequence only runs if a capture was active. Preview polling is
                        // stopped first, then one full image is requested.
                        if (Capturing == true)
                        {
                            oImageAssembly.StopPreviewCapture();
                            oImageAssembly.CaptureFullImage();
                        }
                    }
                }

				// Capturing is assigned last on purpose. The stop branch above reads the old value
				// to decide whether a capture was running. This assignment also starts or stops
				// the preview timer.
				Capturing = value;
			}
		}

		/// <summary>
		/// Zoom property.
		/// </summary>
		public bool EnableZoom 
		{ 
			get 
			{ 
				return mEnableZoom; 
			} 
			set 
			{ 
				mEnableZoom = value;

				if(value) 
					Controls.Add(oTrackbar);
				else 
					Controls.Remove(oTrackbar);

				ResizeDrawingRect();
			}
		}

		/// <summary>
		/// Scrollbar property.
		/// </summary>
		public bool EnableScrollbars 
		{ 
			get 
			{ 
				return mEnableScrollbars; 
			} 
			set 
			{ 
				mEnableScrollbars = value;

				// Scrollbars are only shown once zoomed past the minimum, because at minimum zoom
				// the whole image is visible. The same test is used in ResizeDrawingRect and the
				// trackbar handler.
				if((mEnableScrollbars == true) && (oTrackbar.Value > oTrackbar.Minimum))
					ShowScrollbars = true;
				else
					ShowScrollbars = false;
			}
		}

		/// <summary>
		/// Scrollbar property.
		/// </summary>
		private bool ShowScrollbars 
		{ 
			set 
			{ 
				if (value == true)
				{
					Controls.Add(oHscroll); 
					Controls.Add(oVscroll); 
				}
				else 
				{
					Controls.Remove(oHscroll); 
					Controls.Remove(oVscroll); 
				}

				ResizeDrawingRect();
			}
		}

		/// <summary>
		/// Aimer.  True for on, False for off.  800 series
		/// only feature.
		/// </summary>
		public bool Aimer
		{
			get
			{
				try
				{
                    // On the device the cached value is refreshed from the imaging library.
                    // Elsewhere the last value set is returned, so the control also works off the
                    // device. Enable752x480, Illumination, Profile and EnableNativeResolution
                    // follow the same pattern.
                    if (Environment.OSVersion.Platform == PlatformID.WinCE)
                    {
                        mAimer = oImageAssembly.Aimer;
                    }

					return mAimer;
				}
				catch(Exception)
				{
					throw;
				}
			}
			set
			{
				try
				{
					mAimer = value;

                    if (Environment.OSVersion.Platform == PlatformID.WinCE)
                    {
                        oImageAssembly.Aimer = mAimer;
                    }
				}
				catch(Exception)
				{
					throw;
				}
			}
		}

		/// <summary>
		/// Flag to enable 752x480 mode.  True to enable, False to disable.  800 series only
		/// feature.
		/// </summary>
		public bool Enable752x480
		{
			get
			{
				try
				{
                    if (Environment.OSVersion.Platform == PlatformID.WinCE)
                    {
                        mEnable752x480 = oImageAssembly.Enable752x480;
                    }

					return mEnable752x480;
				}
				catch(Exception)
				{
					throw;
				}
			}
			set
			{
				try
				{
					mEnable752x480 = value;

                    if (Environment.OSVersion.Platform == PlatformID.WinCE)
                    {
                        oImageAssembly.Enable752x480 = mEnable752x480;
                    }

				}
				catch(Exception)
				{
					throw;
				}
			}
		}

		/// <summary>
		/// Flag to enable/disable onboard illumination.  800 series only
		/// feature.
		/// </summary>
		public bool Illumination
		{
			get
			{
				try
				{
                    if (Environment.OSVersion.Platform == PlatformID.WinCE)
                        mIllumination = oImageAssembly.Illumination;

					return mIllumination;
				}
				catch(Exception)
				{
					throw;
				}
			}
			set
			{
				try
				{
					mIllumination = value;

                    if (Environment.OSVersion.Platform == PlatformID.WinCE)
                        oImageAssembly.Illumination = mIllumination;

				}
				catch(Exception)
				{
					throw;
				}
			}
		}
		private bool mIllumination = false;

		/// <summary>
		/// Configuration file path.
		/// </summary>
		public string ConfigFilePath
		{
			get
			{
				return mConfigFilePath;
			}
			set
			{
				mConfigFilePath = value;
			}
		}
		private string mConfigFilePath = "/Honeywell/ImagingProfiles.exm";

		/// <summary>
		/// Imaging profile.
		/// </summary>
		public string Profile
		{
			get
			{
				try
				{
					if (Environment.OSVersion.Platform == System.PlatformID.WinCE)
						mProfile = oImageAssembly.Profile;

					return mProfile;
				}
				catch(Exception)
				{
					throw;
				}
			}
			set
			{
				try
				{
					mProfile = value;

					if(Environment.OSVersion.Platform == System.PlatformID.WinCE)
						oImageAssembly.Profile = mProfile;
				}
				catch(Exception)
				{
					throw;
				}
			}
		}
		private string mProfile = "Normal";

		/// <summary>
		/// Trigger key property, use TriggerKeys.None for no key, 
		/// TriggerKeys.Enter for ENTER key and TriggerKeys.Scan for 
		/// Scan key (default).
		/// </summary>
		public TriggerKeys TriggerKey
		{
			get {return m_TriggerKey;}
			set
			{
				m_TriggerKey = value;

				if(value == TriggerKeys.None)
				{
                    if (Environment.OSVersion.Platform == PlatformID.WinCE)
                        oHotKey.RegisterHotKey((int)m_TriggerKey, false);

					return;
				}

                // The key is first called with false and then with true, so setting the same key
                // again is released before it is taken.
                if (Environment.OSVersion.Platform == PlatformID.WinCE)
                {
                    oHotKey.RegisterHotKey((int)m_TriggerKey, false);
                    oHotKey.RegisterHotKey((int)m_TriggerKey, true);
                }
			}
		}
		/// <summary>
		/// The default is not passed to oHotKey until TriggerKey is assigned, because the
		/// constructor never runs this setter.
		/// </summary>
		private TriggerKeys m_TriggerKey = TriggerKeys.Scan;
    

		/// <summary>
		/// This property is read-only.  It returns a string array of 
		/// profile list the device is currently configured for.
		/// </summary>
		public string[] ProfileList
		{
			get
			{
				try
				{
                    // Off the device this returns null, because mProfileList is only ever filled
                    // from the device.
                    if (Environment.OSVersion.Platform == PlatformID.WinCE)
                        mProfileList = oImageAssembly.ProfileList;

					return mProfileList;
				}
				catch(Exception)
				{
					throw;
				}
			}
		}
		private string[] mProfileList;

		#endregion

		#region Components
		/// <summary>
		/// Image assembly wrapper handle.
		/// </summary>
		private ImageAssembly oImageAssembly;

		/// <summary>
		/// Provides the ability to capture hotkeys.
		/// </summary>
		private HotKey oHotKey;

		/// <summary>
		/// Trackbar used for Zooming In and Out.
		/// </summary>
		private System.Windows.Forms.TrackBar oTrackbar;

		/// <summary>
		/// Vertical Scrollbar to pan up and down on Zoomed in images.
		/// </summary>
		private System.Windows.Forms.VScrollBar oVscroll;

		/// <summary>
		/// Horizontal ScrollBar to pan left and right on Zoomed in images.
		/// </summary>
		private System.Windows.Forms.HScrollBar oHscroll;

		/// <summary>
		/// Image rectangle area to duplicate the image on.
		/// </summary>
		private System.Drawing.Rectangle imageRectangle;

		/// <summary>
		/// Zoom constant width value.
		/// </summary>
		private int ZoomWidthValue;

		/// <summary>
		/// Zoom constant height value.
		/// </summary>
		private int ZoomHeightValue;

		/// <summary>
		/// Off-screen drawing buffer.
		/// </summary>
		private Bitmap backBuffer;

		/// <summary>
		/// Embedded bitmap shown on non-CE platforms.
		/// </summary>
		private Image embeddedGraphic = null;

		/// <summary>
		/// Raises hotkey event and changes the state of the Capturing property.
		/// </summary>
		private System.Windows.Forms.Timer oCaptureTimer;

		/// <summary>
		/// True when preview image is loaded from oImageAssembly.oPreviewEvent, false if not.
		/// </summary>
		private bool bPreviewImage = false;

		/// <summary>
		/// Aspect ratio flag.
		/// </summary>
		private bool mAspectRatio = false;

		/// <summary>
		/// Zoom flag.
		/// </summary>
		private bool mEnableZoom = false;

		/// <summary>
		/// Scrollbar flag.
		/// </summary>
		private bool mEnableScrollbars = false;

		/// <summary>
		/// 800 series only features.. Enables or disables the aimer
		/// </summary>
		private bool mAimer = false;

		/// <summary>
		/// 800 series only features.. Sets imager for 752x480 resolution
		/// </summary>
		private bool mEnable752x480 = false;

		/// <summary>
		/// 800 series only clearImage to load initial image so
		/// no dependency on attached camera.
		/// </summary> 
		private bool mEnableNativeResolution = false;

		#endregion

		#region Constructors
        /// <summary>
        /// .NET user control constructor. Runs on desktop and Windows CE device.
        /// </summary>
        public ImagingUserControl()
		{
			try
			{
				//Required for Windows Form Designer support
				InitializeComponent();

				//So they get resized by the .NET runtime.
                this.Dock = DockStyle.Fill;

				//Declare Image Assembly object.
				oImageAssembly = new ImageAssembly();
				oImageAssembly.PreviewEvent += new ImageAssembly.PreviewEventHandler(oImageAssembly_PreviewEvent);
				oImageAssembly.ImageEvent += new ImageAssembly.ImageEventHandler(this.Imaging_ImageEvent);

				//Declare Hotkey event.
				oHotKey = new MiveRix.Embedded.Utility.HotKey();
				oHotKey.HotKeyEvent += new HotKey.HotKeyEventHandler(oHotKey_HotKeyEvent);

				//Declare Vertical scrollbar and assign attributes.
				oVscroll = new VScrollBar();
				oVscroll.Anchor = AnchorStyles.Right;
				oVscroll.Dock = System.Windows.Forms.DockStyle.Right;
				oVscroll.LargeChange = (int)ScrollChange.Large;
				oVscroll.SmallChange = (int)ScrollChange.Small;
				// The range is collapsed to one value, the centre of a 640x480 image, matching the
				// initial pointOfFocus until RecalculateScrollBarRanges sets the real range.
				// Maximum is set before Minimum.
				oVscroll.Maximum = 240;
				oVscroll.Minimum = 240;

				//Declare Horizontal scrollbar and assign attributes.
				oHscroll = new HScrollBar();
				oHscroll.Anchor = AnchorStyles.Bottom;
				oHscroll.Dock = System.Windows.Forms.DockStyle.Bottom;
				oHscroll.LargeChange = (int)ScrollChange.Large;
				oHscroll.SmallChange = (int)ScrollChange.Small;
				oHscroll.Maximum = 320;
				oHscroll.Minimum = 320;

				//Declare value changed methods and add event.
				this.oVscroll.ValueChanged += new EventHandler(this.oVscroll_ValueChanged);
				this.oHscroll.ValueChanged += new EventHandler(this.oHscroll_ValueChanged);

				//Declare Trackbar and assign attributes.
				oTrackbar = new TrackBar();
				oTrackbar.Location = new Point(0, 0);
				oTrackbar.Dock = DockStyle.Top;
				oTrackbar.Anchor = AnchorStyles.Left | AnchorStyles.Right;
				// This takes the designer width of 171. Docking at the top then stretches the
				// trackbar with the control.
				oTrackbar.Width = this.Width;
				oTrackbar.Height = 31;
				oTrackbar.Maximum = 10;
				oTrackbar.Minimum = 1;
				oTrackbar.SmallChange = 1;
				oTrackbar.LargeChange = 1;
				oTrackbar.ValueChanged += new EventHandler(oTrackbar_ValueChanged);

				//Create new rectangle for size of the picture box.
				imageRectangle = new Rectangle(0, 0, this.Width, this.Height);
				this.Resize += new EventHandler(this.ImagingUserControl_Resize);

				//Initial focal point at the center of a 640x480 image.
				pointOfFocus.X = 320;
				pointOfFocus.Y = 240;

				//Initialize new timer, based off 10 millisecond interval, 
				//and initial enabled state against the boolean 'Capturing' variable.
				oCaptureTimer = new System.Windows.Forms.Timer();
				// At 10 ms, preview frames are requested as fast as the message loop delivers
				// ticks while Capturing is true. The timer is off at start, because Capturing
				// starts false.
				oCaptureTimer.Interval = 10;
				oCaptureTimer.Enabled = Capturing;
				oCaptureTimer.Tick += new EventHandler(oCaptureTimer_Tick);

				ResizeDrawingRect();
			} 
			catch (Exception) 
			{
				throw;
			}
		}
        
		/// <summary>
		/// Finalizer.
		/// </summary>
		~ImagingUserControl()
		{
			//Cleanup resources
			Dispose(false);
		}

		/// <summary>
		/// .NET compact framework user control dispose.
		/// </summary>
		/// <param name="disposing">Determines whether the managed resources should be released.</param>
		protected override void Dispose(bool disposing)
		{
			try
			{
                // Owned components are only released on Windows CE, and only when called from
                // Dispose, not from the finalizer. The designer container and the base class are
                // always handled.
                if (Environment.OSVersion.Platform == PlatformID.WinCE)
                {
                    if (disposing == true)
                    {
                        oImageAssembly.Dispose();
                        // The trigger key is released before the hotkey object is disposed.
                        oHotKey.RegisterHotKey((int)m_TriggerKey, false);
                        oHotKey.Dispose();
                        oTrackbar.Dispose();
                        oVscroll.Dispose();
                        oHscroll.Dispose();

                        if (backBuffer != null)
                            backBuffer.Dispose();

                        oCaptureTimer.Dispose();

                        if (mImage != null)
                            mImage.Dispose();

                        if (mFullImage != null)
                            mFullImage.Dispose();

                        if (embeddedGraphic != null)
                            embeddedGraphic.Dispose();
                    }
                } 

                if (disposing == true && components != null)
                    components.Dispose();

                base.Dispose(disposing);
			}
			catch (Exception)
			{
				throw;
			}
		}
		#endregion
		#region EventHandlers
		/// <summary>
		/// Hotkey event.  Determines if the key is continously being pressed
		/// down or let up.
		/// </summary>
		/// <param name="sender">Object that initiated the event.</param>
		/// <param name="e">HotKey.HotKeyEventArgs describing the event to handle.</param>
		private void oHotKey_HotKeyEvent(object sender, HotKey.HotKeyEventArgs e)
		{
			try
			{
				//Determine if the key is down or not.
				if(e.HotKeyState == HotKey.HotKeyStates.KeyDown)
				{
					//If we are executing a capture, then return 
					if((Capturing == true) || (AutoCapture == true))
						return;

					//If scrollbars are enabled, set to their minimum and disable controls.
					if(EnableScrollbars == true)
					{
						// The view is forced back to the unzoomed, unscrolled state so the preview
						// is shown whole during capture.
						oHscroll.Value = oHscroll.Minimum;
						oVscroll.Value = oVscroll.Minimum;
						oHscroll.Enabled = false;
						oVscroll.Enabled = false;
					}

					//If the zoom flag is true, then set trackbar to the Zoom out position
					//and disable it.
					if((EnableZoom == true) || (SilentZoom == true))
					{
						oTrackbar.Value = (int)Magnification.Out;
						oTrackbar.Enabled = false;
					}

					//Start image preview session.
					Capturing = true;
				}
				else
				{
					//Stop Image capturing.
					Capturing = false;

					//If scrollbars are enabled, set enable to true.
					if(EnableScrollbars == true)
					{
						oHscroll.Enabled = true;
						oVscroll.Enabled = true;
					}

					//If the zoom flag is true, then set trackbar to enable.
					if((EnableZoom == true) || (SilentZoom == true))
						oTrackbar.Enabled = true;

					//Grab the current full image and put it into the image display control.
					oImageAssembly.CaptureFullImage();
					oImageAssembly.StopPreviewCapture();
				}
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// Overriden OnPaint() method for .NET user control.  If using the PocketPC emulator, a bitmap is displayed.
		/// </summary>
		/// <param name="e">PaintEventArgs event arguments.</param>
		protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
		{
			try
			{
				//If debugging platform (Pocket PC Emulator)
				if (System.Environment.OSVersion.Platform != System.PlatformID.WinCE)
				{
					//Get a handle to the embedded resource
					System.Reflection.Assembly asm = System.Reflection.Assembly.GetExecutingAssembly();
					// The bitmap is loaded from the assembly resource on every paint and disposed
					// afterwards, so between paints embeddedGraphic holds a disposed bitmap.
					embeddedGraphic = new Bitmap(asm.GetManifestResourceStream("MiveRix.Embedded.Imaging.movieClip.bmp"));

					//Duplicate the dimensions of the picture box on the bitmap buffer.
					using(Graphics gxLarge = Graphics.FromImage(backBuffer))
					{
						gxLarge.Clear(this.BackColor);
						gxLarge.DrawImage(embeddedGraphic, imageRectangle, new Rectangle(0, 0, embeddedGraphic.Width, embeddedGraphic.Height), GraphicsUnit.Pixel);
					}
					//Dwaw the buffered image.
					e.Graphics.DrawImage(backBuffer, 0, 0);
					embeddedGraphic.Dispose();
				}
				//If real device, Windows CE
				else if(this.Image != null)
				{
					//If buffer bitmap is available
					if(backBuffer != null)
					{
						//Duplicate the dimensions of the picture box on the bitmap buffer.
						using(Graphics gxLarge = Graphics.FromImage(backBuffer))
						{
							gxLarge.Clear(this.BackColor);

							// Whenever bPreviewImage is true, this branch is taken whatever the
							// zoom flags are. A preview frame is always stretched whole into
							// imageRectangle, and only the full image is zoomed or panned.
							if(((EnableZoom == false) && (SilentZoom == false) && (bPreviewImage == true)) || (bPreviewImage == true))
								gxLarge.DrawImage(this.Image, imageRectangle, new Rectangle(0, 0, this.Image.Width, this.Image.Height), GraphicsUnit.Pixel);
							else
							{
								RecalculateSourceSize();
								// The source rectangle is centred on the focal point. With focus X
								// 320 and width 64, the left edge is 320 - 32 = 288.
								srcRect.X = (pointOfFocus.X - (srcRect.Width / 2));
								srcRect.Y = (pointOfFocus.Y - (srcRect.Height / 2));
								// The zoomed path reads from FullImage, not Image, so panning and
								// zooming always show the full-resolution buffer.
								gxLarge.DrawImage(this.FullImage, imageRectangle, srcRect, GraphicsUnit.Pixel);
							}

							//Draw the buffered image.
							e.Graphics.DrawImage(backBuffer, 0, 0);
						}
					}
				}
				//No images have been loaded, generate a clear image.
				else
				{
					// The background must be cleared here, because OnPaintBackground paints
					// nothing.
					e.Graphics.Clear(this.BackColor);
				}
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// Overriden OnPaintBackground() method for .NET user control.  Do not use.
		/// </summary>
		/// <param name="e">PaintEventArgs event arguments.</param>
		protected override void OnPaintBackground(System.Windows.Forms.PaintEventArgs e)
		{
			//Do not remove this method. This method does not call 
			//base.OnPaintBackground(e).  You want controls that call into this assembly
			//to dictate what the background paint should look like.
		}

		/// <summary>
		/// .NET control resized event.  Maintains the height to width ratio during the 
		/// re-size operation.
		/// </summary>
		/// <param name="sender">Object that initiated the event.</param>
		/// <param name="e">Event arguments.</param>
		private void ImagingUserControl_Resize(object sender, EventArgs e)
		{
			try
			{
				//Scale viewing rectangle.
				//Set the picture box to the correct size.
                if ((System.Environment.OSVersion.Platform != PlatformID.WinCE) && (AspectRatio == true))
                {
                    // The first resize only records a reference size. Ratio correction starts from
                    // the second resize.
                    if ((this.mOldSize.Width == 0) && (this.mOldSize.Height == 0))
                    {
                        this.OldSize = new System.Drawing.Size(this.Width, this.Height);
                        return;
                    }

                    int widthRatio = 0;
                    int heightRatio = 0;

                    if (Enable752x480 == false)
                    {
                        // Each value is the other side for a 4:3 shape. For example, a width of
                        // 320 gives a height of 240, and a height of 240 gives a width of 320.
                        widthRatio = this.Width * 3 / 4;
                        heightRatio = this.Height * 4 / 3;    //640x480
                    }
                    else
                    {
                        // 752x480 reduces to 47:30, so a width of 470 gives a height of 300.
                        widthRatio = this.Width * 30 / 47;
                        heightRatio = this.Height * 47 / 30;    //752x480
                    }

                    // The side that grew or shrank decides which side is recomputed. Assigning
                    // Height or Width here raises Resize again while OldSize still holds the
                    // earlier size.
                    if (OldSize.Width < Width)
                        Height = widthRatio;
                    if (OldSize.Height < Height)
                        Width = heightRatio;
                    if (OldSize.Width > Width)
                        Height = widthRatio;
                    if (this.OldSize.Height > this.Height)
                        Width = heightRatio;

                    OldSize = new System.Drawing.Size(this.Width, this.Height);
                }

                ResizeDrawingRect();

                //Create the backbuffer image
                if (backBuffer != null)
                    backBuffer.Dispose();

                // The back buffer is only created here, at the control's full size, and is
                // replaced on every resize. On the device, nothing is drawn until at least one
                // resize has happened.
                backBuffer = new Bitmap(this.Width, this.Height, System.Drawing.Imaging.PixelFormat.Format16bppRgb555);
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// CapturePreviewImage event.  PreviewEvent returns the first couple of images.  This is
		/// used to give feedback to the user that something is actually happening and you are not
		/// still stuck on the scanner preview window.
		/// </summary>
		/// <param name="sender">Object that initiated the event.</param>
		/// <param name="e">ImageAssembly.ImageEventArgs describing the event to handle.</param>
		private void oImageAssembly_PreviewEvent(object sender, ImageAssembly.ImageEventArgs e)
		{
			try
			{
				//Load the first preview image into the picture box.
				//Have to retrieve to maintain Image height,width.
				bPreviewImage = true;
				// The event image becomes owned by the control and is disposed when the next image
				// arrives. PreviewEvent subscribers receive that same object, so they must not
				// keep it past the next frame.
				this.Image = e.Image;
				// Subscribers are raised after the image is stored and painted.
				OnPreviewEvent(e);
			}
			catch(Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// CaptureImage event.  ImageEvent returns the current image.
		/// </summary>
		/// <param name="sender">Object that initiated the event.</param>
		/// <param name="e">ImageAssembly.ImageEventArgs describing the event to handle.</param>
		private void Imaging_ImageEvent(object sender, ImageAssembly.ImageEventArgs e)
		{
            try
            {
                // A failed capture brings no image: the buffers, focus and zoom step stay as they were.
                if (e.Image != null)
                {
                    //Set flag to determine what to paint, preview or full image.
                    bPreviewImage = false;

                    //Load full image into the full image buffer.
                    this.FullImage = e.Image;

                    // The focal point starts at the image centre, for example (320, 240) for 640x480.
                    // The scrollbar ranges built in RecalculateScrollBarRanges are centred on it.
                    pointOfFocus.X = this.FullImage.Width / 2;
                    pointOfFocus.Y = this.FullImage.Height / 2;

                    //Set Constant Zoom value so when the Zoom variable changes you can multiply the 
                    //width by Zoom to get the new size zoomed into the image.
                    //Example, 640/(10) = 64, if zoom = 10, then 64*10 = 640, thus you can see the whole image.
                    //Example, 640/(1) = 640, if zoom = 0, then 640 * 1 = 640, thus you can only see the left most pixel.
                    ZoomWidthValue = this.FullImage.Width / (this.oTrackbar.Maximum);
                    ZoomHeightValue = this.FullImage.Height / (this.oTrackbar.Maximum);
                }

                // Subscribers are raised only after the buffer, focus and zoom step are
                // consistent.
                OnImageEvent(e);

                //Update the picture box with the full image.
                this.Invalidate();
            }
            catch (Exception)
            {
                throw;
            }
		}

		/// <summary>
		/// Trackbar scrollwheel event for Zooming in and out.
		/// </summary>
		/// <param name="sender">Object that initiated the event.</param>
		/// <param name="e">Event arguments.</param>
		private void oTrackbar_ValueChanged(object sender, System.EventArgs e)
		{
			try
			{
				//Before any full image is captured or loaded there is nothing to size.
				if (this.FullImage != null)
				{
					//Recalculate source size.
					RecalculateSourceSize();
			
					//Recalculate scrollbar ranges for new zoom value.
					//Ensure the current focal point is not outside of the scrollbar ranges.
					RecalculateScrollBarRanges();
				}

				//If Scrollbar is defined and Zoom out is at 0, then disable.
				//otherwise enable.
				if (EnableScrollbars == true)
					ShowScrollbars = (oTrackbar.Value == oTrackbar.Minimum) ? false : true;

				//Update screen.
				this.Invalidate();
			}
			catch(Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// ValueChange event for Horizontal Scrollbar for the zoomed in picture box.
		/// </summary>
		/// <param name="sender">Object that initiated the event.</param>
		/// <param name="e">Event arguments.</param>
		private void oHscroll_ValueChanged(object sender, System.EventArgs e)
		{
			try
			{
				//Nudge the focal point on.
				pointOfFocus.X = oHscroll.Value;
				this.Invalidate();
			}
			catch(Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// ValueChange event for Vertical Scrollbar for the zoomed in picture box.
		/// </summary>
		/// <param name="sender">Object that initiated the event.</param>
		/// <param name="e">Event arguments.</param>
		private void oVscroll_ValueChanged(object sender, System.EventArgs e)
		{
			try
			{
				//Nudge the focal point up.
				pointOfFocus.Y = oVscroll.Value;
				this.Invalidate();
			}
			catch(Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// Capture preview image timer.  Attemps to capture a preview (low resolution) image.
		/// </summary>
		/// <param name="sender">Object that initiated the event.</param>
		/// <param name="e">Event arguments.</param>
		private void oCaptureTimer_Tick(object sender, System.EventArgs e)
		{
			try
			{
				//Capture image.
				oImageAssembly.CapturePreviewImage();
			}
			catch(Exception)
			{
				throw;
			}
		}
		#endregion
		#region ClassMethods
		
		/// <summary>
		/// Resize image rectangle.
		/// </summary>
		private void ResizeDrawingRect()
		{
			try
			{
				imageRectangle.X = 0;
				// The trackbar is docked at the top, so when zoom is enabled the image starts
				// below it.
				imageRectangle.Y = (EnableZoom == true) ? oTrackbar.Height : 0;

				//Set width/height 
                if (AspectRatio == true)
                {
                    // The ratio comes from the control size, and the width is then derived from
                    // the reduced height. For example, a 240x180 control with the trackbar gives a
                    // height of 180 - 31 = 149 and a width of 149 * 1.333 = 198.
                    double aspectRatio = (double)Width / (double)Height;

                    imageRectangle.Height = (EnableScrollbars == true && oTrackbar.Value > oTrackbar.Minimum) ? Height - oHscroll.Height : Height;
                    if (EnableZoom == true)
                        imageRectangle.Height -= oTrackbar.Height;

                    imageRectangle.Width = (int)(imageRectangle.Height * aspectRatio);
                }
                else
                {
                    // Room for the scrollbars is only taken while they are visible, which uses the
                    // same condition as EnableScrollbars.
                    imageRectangle.Width = (EnableScrollbars == true && oTrackbar.Value > oTrackbar.Minimum) ? Width - oVscroll.Width : Width;
                    imageRectangle.Height = (EnableScrollbars == true && oTrackbar.Value > oTrackbar.Minimum) ? Height - oHscroll.Height : Height;

                    if (EnableZoom == true)
                        imageRectangle.Height -= oTrackbar.Height;
                }

				Invalidate();
			}
			catch(Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// Recalculate scrollbar range based on the zoom value and image size.
		/// </summary>
		private void RecalculateScrollBarRanges()
		{
			try
			{
				//Zoom out to full screen image.
				//Set minimum scale 
				//inside of the image.
				oHscroll.Minimum = (srcRect.Width / 2);

				//Set max scale to size of image.
				oHscroll.Maximum = this.FullImage.Width - oHscroll.Minimum;

				//Set min scale same as Pan Left
				//inside of the image.
				oVscroll.Minimum = srcRect.Height / 2;
            
				//Set max scale to the size of image.
				oVscroll.Maximum = this.FullImage.Height - oVscroll.Minimum;

				//In Zoomed in pictures the opportunity exists
				//to be outside of the scrollbar maximum images bounds,
				//when the image is returned to its full size.  Re-adjust.

				//Adjust horizontal scrollbar
				pointOfFocus.X = (pointOfFocus.X <= oHscroll.Maximum) ? pointOfFocus.X : oHscroll.Maximum;
				oHscroll.Value = (pointOfFocus.X >= oHscroll.Minimum) ? pointOfFocus.X : oHscroll.Minimum;

				//Adjust vertical scrollbar
				pointOfFocus.Y = (pointOfFocus.Y <= oVscroll.Maximum) ? pointOfFocus.Y : oVscroll.Maximum;
				oVscroll.Value = (pointOfFocus.Y >= oVscroll.Minimum) ? pointOfFocus.Y : oVscroll.Minimum;

				//Reset focus point
				pointOfFocus.X = oHscroll.Value;
				pointOfFocus.Y = oVscroll.Value;
			}
			catch(Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// Calculates new dimensions of source bitmap image starting from x,y for Zoom In and Out.
		/// </summary>
		private void RecalculateSourceSize()
		{
			try
			{
				// The source width shrinks as the trackbar value grows: ZoomWidthValue times
				// (Maximum - Value + 1). With a 640-wide full image and ZoomWidthValue 64, Value 1
				// gives 64 * 10 = 640 (whole image), and Value 10 gives 64 * 1 = 64 pixels, a
				// tenfold zoom. Without either zoom flag the full image size is used.
				srcRect.Width = ((EnableZoom == true) || (SilentZoom == true)) ? ZoomWidthValue * ((oTrackbar.Maximum - oTrackbar.Value) + 1) : this.FullImage.Width;
				srcRect.Height = ((EnableZoom == true) || (SilentZoom == true)) ? ZoomHeightValue * ((oTrackbar.Maximum - oTrackbar.Value) + 1) : this.FullImage.Height;
			}
			catch(Exception)
			{
				throw;
			}
		}

		#endregion

		#region ImageAssemblyWrapper
		/// <summary>
		/// Adjusts the brightness of the image.  This function takes 1 and 2 parameters.  The first parameter is the 
		/// image to adjust the brightness on, the 2nd is the brightness level from 0 through 255.  Black is full 
		/// brightness, white is zero brightness.
		/// </summary>
		/// <param name="brightness">brightness ('0' through '255'): black is full brightness, white is zero brightness</param>
		public void AdjustBrightness(int brightness)
		{
			try
			{
				oImageAssembly.AdjustBrightness(brightness);

				//Update the image preview control
				Image = oImageAssembly.GetImage();

				//Update the fullsize buffer, to be used in scaling images.
				FullImage = new Bitmap(Image);
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// Adjusts the contrast of the image.  This function takes 1 and 2 parameters.  The first parameter is the
		/// image to adjust the contrast on, the 2nd is the contrast level from 0 through 100.
		/// </summary>
		/// <param name="contrast">contrast  ('0' through<0%>, '128' through <50%>, or '255' through <100%>)</param>
		public void AdjustContrast(int contrast)
		{
			try
			{
				oImageAssembly.AdjustContrast(contrast);

				//Update the image preview control
				Image = oImageAssembly.GetImage();

				//Update the fullsize buffer, to be used in scaling images.
				FullImage = new Bitmap(Image);
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// Changes the threshold of the image.  This function takes 1 and 2 parameters.  The first parameter is the 
		/// source image, the second parameter is the threshold value which can be between 0 and 255. 
		/// </summary>
		/// <param name="threshold">threshold value</param>
		public void AdjustThreshold(int threshold)
		{
			try
			{
				oImageAssembly.AdjustThreshold(threshold);

				//Update the image preview control
				Image = oImageAssembly.GetImage();

				//Update the fullsize buffer, to be used in scaling images.
				FullImage = new Bitmap(Image);
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// Average algorithm works on multi-colored images only (not monochrome images). This function takes 1 parameter.
		/// The only parameter taken is the source image to average. This function uses the average of the RGB values
		/// to determine the resulting image value.
		/// </summary>
		public void AverageAlgorithm()
		{
			try
			{
				oImageAssembly.AverageAlgorithm();

				//Update the image preview control
				Image = oImageAssembly.GetImage();

				//Update the fullsize buffer, to be used in scaling images.
				FullImage = new Bitmap(Image);
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// Create Blank Image.  The application can use the memory and add custom information
		/// into the image and save the buffer into flash using the SaveAnyFile Library. 
		/// <param name="bkgColor">background color of the cleared image (rgb value)</param>
		/// </summary>
		public void ClearImage(Color bkgColor)
		{
			try
			{
				oImageAssembly.ClearImage(bkgColor);

				//Update the image preview control
				Image = oImageAssembly.GetImage();

				//Update the fullsize buffer, to be used in scaling images.
				FullImage = new Bitmap(Image);
				Invalidate();
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// Crops the current Image to a new size. Takes 5 parameters.  The first parameter is previously declared as an empty
		/// Image.  The 2nd and 3rd parameters are the start position for the x and y of the original image. The 4th and 5th parameter are 
		/// the new width and height.
		/// </summary>
		/// <param name="x">start position (x-axis) of original image</param>
		/// <param name="y">start position (y-axis) of original image</param>
		/// <param name="width">new width of image</param>
		/// <param name="height">new height of image</param>
		public void CropImage(int x, int y, int width, int height)
		{
			try
			{
				oImageAssembly.CropImage(x, y, width, height);

				//Update the image preview control
				Image = oImageAssembly.GetImage();

				//Update the fullsize buffer, to be used in scaling images.
				FullImage = new Bitmap(Image);

				//The size changed: centre the focus and take the zoom step from the new size.
				pointOfFocus.X = this.FullImage.Width / 2;
				pointOfFocus.Y = this.FullImage.Height / 2;
				ZoomWidthValue = this.FullImage.Width / (this.oTrackbar.Maximum);
				ZoomHeightValue = this.FullImage.Height / (this.oTrackbar.Maximum);
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// Despeckle algorithm works on a single scan line, scanning from left to right. The 2 parameter specifies the border
		/// color to use to surround a black speckle whose width is less than the threshold value. 
		/// </summary>
		/// <param name="threshold">integer specifying the width threshold for black speckles</param>
		/// <param name="bkgColor">background color of the image (rgb value)</param>
		public void DespeckleImage(int threshold, Color bkgColor)
		{
			try
			{
				oImageAssembly.DespeckleImage(threshold, bkgColor);

				//Update the image preview control
				Image = oImageAssembly.GetImage();

				//Update the fullsize buffer, to be used in scaling images.
				FullImage = new Bitmap(Image);
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// Perform an efficient  error diffusion (Floyd-Steinberg) based image dither on an image.
		/// </summary>
		/// <param name="ditherMode">dither mode</param>
		public void DitherAlgorithm(ImageAssembly.ImageDither ditherMode)
		{
			try
			{
				oImageAssembly.DitherAlgorithm(ditherMode);

				//Update the image preview control
				Image = oImageAssembly.GetImage();

				//Update the fullsize buffer, to be used in scaling images.
				FullImage = new Bitmap(Image);
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// Flips image. The 1st parameter is the image to flip and the 2nd parameter the flip direction.
		/// image flip directions vertically
		/// </summary>
		/// <param name="flipMode">image flip direction</param>
		public void FlipImage(ImageAssembly.ImageFlip flipMode)
		{
			try
			{
				oImageAssembly.FlipImage(flipMode);

				//Update the image preview control
				Image = oImageAssembly.GetImage();

				//Update the fullsize buffer, to be used in scaling images.
				FullImage = new Bitmap(Image);
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// Returns the current image color bit count.
		/// </summary>
		/// <returns>returns the bit count</returns>
		public int GetImageBitCount()
		{
			try 
			{
				return oImageAssembly.GetImageBitCount();
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// Returns the current image color depth.
		/// </summary>
		/// <returns>returns the ColorDepth value</returns>
		public ImageAssembly.ColorDepth GetImageColorDepth()
		{
			try
			{
				return oImageAssembly.GetImageColorDepth();
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// Returns the current image.
		/// </summary>
		/// <returns>the current image</returns>
		public Image GetImage()
		{
			try 
			{
				return oImageAssembly.GetImage();
			} 
			catch (Exception) 
			{
				throw;
			}
		}

		/// <summary>
		/// Perform the Infinity filter on an image. This is a special average filter with strong anti-adjancency effects.
		/// It takes a single parameter which is the source image.
		/// </summary>
		public void InfinityFilter()
		{
			try
			{
				oImageAssembly.InfinityFilter();

				//Update the image preview control
				Image = oImageAssembly.GetImage();

				//Update the fullsize buffer, to be used in scaling images.
				FullImage = new Bitmap(Image);
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// Inverts the image color. Takes on parmater, the source target image.
		/// </summary>
		public void InvertImage()
		{
			try
			{
				oImageAssembly.InvertImage();

				//Update the image preview control
				Image = oImageAssembly.GetImage();

				//Update the fullsize buffer, to be used in scaling images.
				FullImage = new Bitmap(Image);
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// Loads an image file specified by filename and sets the pointer to the returned buffer. The buffer contains the
		/// raw image data that can be passed directly to the SaveImageFile function to save the image to a file.
		/// </summary>
		/// <param name="sFilename">filename and path</param>
		/// <param name="fileFormat">format of the image specified by filename</param>
		public void LoadFile(string sFilename, ImageAssembly.ImageFormats fileFormat) 
		{
			try 
			{
				//24 bit bmp files are not supported.
				if (fileFormat == ImageAssembly.ImageFormats.Bmp)
				{
					// FileMode.Open throws if the file does not exist, before the imaging library
					// is called.
					FileStream fs = new FileStream(sFilename, FileMode.Open);
					byte[] header = new byte[32];
					fs.Read(header, 0, 32);
					fs.Close();

					//24 bit file is not supported.
					if (System.Convert.ToInt32(header[28]) == 24)
						throw new ImageException("LoadFile() Does Not Support 24 bit BMP Images!");
				}

				oImageAssembly.LoadFile(sFilename, fileFormat);

				//Zoom to the correct position.
				if(EnableScrollbars == true)
				{
					oHscroll.Value = oHscroll.Minimum;
					oVscroll.Value = oVscroll.Minimum;
				}

				if((EnableZoom == true) || (SilentZoom == true))
					oTrackbar.Value = (int)ScrollChange.Small;

				//Initialize the full size buffer.
				FullImage = oImageAssembly.GetImage();

				// The focus is centred on the loaded image, as on a captured one.
				pointOfFocus.X = this.FullImage.Width / 2;
				pointOfFocus.Y = this.FullImage.Height / 2;

				//Set Constant Zoom value so when the Zoom variable changes you can multiply the 
				//width by Zoom to get the new size zoomed into the image.
				//Example .. 640/(10) = 64, if zoom = 10, then 64*10 = 640, thus you can see the whole image.
				//Example .. 640/(1) = 640, if zoom = 0, then 640 * 1 = 640, thus you can only see the left most pixel.
				ZoomWidthValue = this.FullImage.Width / (this.oTrackbar.Maximum);
				ZoomHeightValue = this.FullImage.Height / (this.oTrackbar.Maximum);

				//Paint shows Image, so the loaded image replaces any earlier preview.
				bPreviewImage = false;
				Image = new Bitmap(this.FullImage);

				Refresh();
			}
			catch (Exception) 
			{
				throw;
			}
		}

		/// <summary>
		/// Takes 4 parameters.  Overlays an image with a date string.  The buffer must be on the heap.  You can
		/// load it from a file and then override the image data with the data/time.  This will require saving
		/// the buffer outside of the Library.  
		/// </summary>
		/// <param name="buffer">image buffer</param>
		/// <param name="alignment">desired location of date and time overlay</param>
		/// <param name="fontHeight">height of date and time overlay string</param>
		/// <param name="rasterOp">logical mode in which date and time overlay is overlaid onto source image.  When overlaying, but not blending, XOR recommended.</param>
		public void OverlayWithBuffer(string buffer, ImageAssembly.ImageAlignment alignment, int fontHeight, ImageAssembly.RasterOp rasterOp)
		{
			try
			{
				oImageAssembly.OverlayWithBuffer(buffer, alignment, fontHeight, rasterOp);

				//Update the image preview control
				Image = oImageAssembly.GetImage();

				//Update the fullsize buffer, to be used in scaling images.
				FullImage = new Bitmap(Image);
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// Overlays an image with a date/time string. The 1st parameter is currently not used and should be set to null.
		/// the 2nd parameter specifies where the date/time is to be drawn, the 3rd parameter is the font height for the 
		/// date/time, and the last parameter is the desired raster op when overlaying, but not blending, XOR is recommended.
		/// </summary>
		/// <param name="alignment">alignment of the string being overlaid</param>
		/// <param name="fontHeight">font height of the date overlay</param>
		/// <param name="rasterOp">logical mode in which the date overlay is overlaid onto the source image</param>
		public void OverlayWithTimeDate(ImageAssembly.ImageAlignment alignment, int fontHeight, ImageAssembly.RasterOp rasterOp) 
		{
			try
			{
				oImageAssembly.OverlayWithTimeDate(alignment, fontHeight, rasterOp);

				//Update the image preview control
				Image = oImageAssembly.GetImage();

				//Update the fullsize buffer, to be used in scaling images.
				FullImage = new Bitmap(Image);
			}
			catch (Exception)
			{
				throw;
			}

		}

		/// <summary>
		/// Performs a rank filter on an image. The first paramter is the target image and the 2nd parameter is
		/// the rank of the image filter ranging from minimum, median and maximum.
		/// </summary>
		/// <param name="rank">specifies filter rank</param>
		public void RankFilter(ImageAssembly.FilterRank rank)
		{
			try
			{
				oImageAssembly.RankFilter(rank);

				//Update the image preview control
				Image = oImageAssembly.GetImage();

				//Update the fullsize buffer, to be used in scaling images.
				FullImage = new Bitmap(Image);
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// Saves a raw image into file system specified by the filename with the specified image format. 
		/// </summary>
		/// <param name="sFilename">filename</param>
		/// <param name="fileFormat">image format</param>
		/// <param name="qualFactor">quality factor of the saved image</param>
		public void SaveFile(string sFilename, ImageAssembly.ImageFormats fileFormat, int qualFactor) 
		{
			try 
			{
				oImageAssembly.SaveFile(sFilename, fileFormat, qualFactor);
			}
			catch (Exception) 
			{
				throw;
			}
		}

		/// <summary>
		/// The scale function scales the image to the specified percentage. The 1st parameter is the desired image
		/// the 2nd parameter is the integral scale percentage.
		/// </summary>
		/// <param name="scale">image scale</param>
		public void Scale(int scale)
		{
			try
			{
				oImageAssembly.Scale(scale);

				//Update the image preview control
				Image = oImageAssembly.GetImage();

				//Update the fullsize buffer, to be used in scaling images.
				FullImage = new Bitmap(Image);

				//The size changed: centre the focus and take the zoom step from the new size.
				pointOfFocus.X = this.FullImage.Width / 2;
				pointOfFocus.Y = this.FullImage.Height / 2;
				ZoomWidthValue = this.FullImage.Width / (this.oTrackbar.Maximum);
				ZoomHeightValue = this.FullImage.Height / (this.oTrackbar.Maximum);
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// Sharpens the image. Takes 2 parameter. The first parameter is the source image, the 2nd parameter
		/// is the sharpening level which can be between 0 and 255, with 255 being the sharpest. This function does
		/// work well on low contrast images.
		/// </summary>
		/// <param name="sharpen">sharpen level</param>
		public void SharpenImage(int sharpen)
		{
			try 
			{
				oImageAssembly.SharpenImage(sharpen);

				//Update the image preview control
				Image = oImageAssembly.GetImage();

				//Update the fullsize buffer, to be used in scaling images.
				FullImage = new Bitmap(Image);
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// Sets the image color depth. Takes 2 parameter. Set's the required image color depth as specified 
		/// by the color parameter. 0 for 1 bpp monochrome, 1 for 4 bpp grayscale, 2 for 8 bpp grayscale, 
		/// 3 for 16 bpp color, and 4 for 24 bpp full RGB. Converts the image accordingly to match the specified color depth.
		/// </summary>
		/// <param name="color">color depth</param>
		public void SetImageColorDepth(ImageAssembly.ColorDepth color)
		{
			try
			{
				oImageAssembly.SetImageColorDepth(color);

				//Update the image preview control
				Image = oImageAssembly.GetImage();

				//Update the fullsize buffer, to be used in scaling images.
				FullImage = new Bitmap(Image);
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// Gamma Correction works on a 1 bit monochrome image. Underflow of the out-of-range pixels are clipped off and overflow
		/// is rolled over. The first parameter is a monochrome source image. The 2nd parameter is the gamma value.
		/// </summary>
		/// <param name="gamma">gamma value</param>
		public void SetImageGammaCorrection(double gamma)
		{
			try
			{
				oImageAssembly.SetImageGammaCorrection(gamma);

				//Update the image preview control
				Image = oImageAssembly.GetImage();

				//Update the fullsize buffer, to be used in scaling images.
				FullImage = new Bitmap(Image);
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// The StretchHistogram function performs Auto-Thresholding on an image. Works best on multi-colored images (not monochrome images). The function
		/// determines the best threshold value for the image and performs a binary RGB threshold on the image using the calculated threshold.
		/// Takes one parameter requiring the image object to be allocated.
		/// </summary>
		public void StretchHistogram()
		{
			try
			{
				oImageAssembly.StretchHistogram();

				//Update the image preview control
				Image = oImageAssembly.GetImage();

				//Update the fullsize buffer, to be used in scaling images.
				FullImage = new Bitmap(Image);
			}
			catch (Exception)
			{
				throw;
			}
		}

		#endregion

		#region KeyActions

		/// <summary>
		/// User Scroll function.  Allows a direction (up, down, left, right) with a 
		/// in which direction to scroll.
		/// </summary>
		/// <param name="direction">Direction to scroll.</param>
		/// <param name="change">Speed in which to scroll in that direction.</param>
		public void Scroll(ScrollDirection direction, ScrollChange change)
		{
			switch(direction)
			{
				case ScrollDirection.Up:
					// A step that would leave the range is refused, not clamped. Near an edge a
					// Large step of 5 may do nothing while a Small step of 1 still moves.
					if((oVscroll.Value - (int)change) < oVscroll.Minimum)
						return;

					oVscroll.Value -= (int)change;
					break;
				case ScrollDirection.Down:
					if((oVscroll.Value + (int)change) > oVscroll.Maximum)
						return;

					oVscroll.Value += (int)change;
					break;
				case ScrollDirection.Left:
					if((oHscroll.Value - (int)change) < oHscroll.Minimum)
						return;

					oHscroll.Value -= (int)change;
					break;
				case ScrollDirection.Right:
					if((oHscroll.Value + (int)change) > oHscroll.Maximum)
						return;

					oHscroll.Value += (int)change;
					break;
				default:
					break;
			}
		
			Invalidate();
		}

		/// <summary>
		/// User Zoom in and Out function.
		/// </summary>
		/// <param name="magnify">Determine In or Out zoom.</param>
		public void Zoom(Magnification magnify)
		{
			try
			{
				// Any call to Zoom turns on SilentZoom for good. From then on painting, source
				// sizing and capture handling behave as if zoom were enabled, even when the
				// trackbar is not shown.
				if(SilentZoom == false)
					SilentZoom = true;

				switch(magnify)
				{
					case Magnification.In:
						// The trackbar moves by TickFrequency per call, and a step past Maximum or
						// Minimum is refused.
						if((oTrackbar.Value+oTrackbar.TickFrequency) > oTrackbar.Maximum)
							return;

						oTrackbar.Value += oTrackbar.TickFrequency;
						break;
					case Magnification.Out:
						if((oTrackbar.Value-oTrackbar.TickFrequency) < oTrackbar.Minimum)
							return;

						oTrackbar.Value -= oTrackbar.TickFrequency;
						break;
					default:
						break;
				}
				Invalidate();
			}
			catch(Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// User Zoom Reset function.  Resets the Zoom to the full size image.
		/// </summary>
		public void ZoomReset()
		{
			// ValueChanged, and so the redraw, only fires if the value actually changes.
			oTrackbar.Value = oTrackbar.Minimum;
		}

		#endregion

		/// <summary>
		/// 800 series only feature..This property is "Set" for the clearImage() 
		/// method's optional 'nativeResolution' flag that defaults to false.
		/// Use instead of the 'startPreviewCapture()' method only if the
		/// preview image shows all white. This loads an initial image without
		/// a dependency on a having a camera actually attached.
		/// </summary>
		public bool EnableNativeResolution
		{
			get
			{
				try
				{
                    if (Environment.OSVersion.Platform == PlatformID.WinCE)
                        mEnableNativeResolution = oImageAssembly.EnableNativeResolution;

					return mEnableNativeResolution;
				}
				catch(Exception)
				{
					throw;
				}
			}
			set
			{
				try
				{
					mEnableNativeResolution = value;

                    if (Environment.OSVersion.Platform == PlatformID.WinCE)
                        oImageAssembly.EnableNativeResolution = mEnableNativeResolution;

				}
				catch(Exception)
				{
					throw;
				}
			}
		}

		#region Enumerations

		/// <summary>
		/// Zoom direction.
		/// </summary>
		public enum Magnification : int
		{
			In = 0,
			Out = 1,
		}

		/// <summary>
		/// Scroll step size.
		/// </summary>
		public enum ScrollChange : int
		{
			/// <summary>
			/// These values are used as pixel steps for the scrollbars and as trackbar steps. Small
			/// also equals the trackbar Minimum.
			/// </summary>
			Small = 1,
			Large = 5,
		}

		/// <summary>
		/// Scroll direction.
		/// </summary>
		public enum ScrollDirection : int
		{
			Up = 0,
			Down = 1,
			Left = 2,
			Right = 3,
		}

		/// <summary>
		/// Keys that can trigger image capturing.
		/// </summary>
		public enum TriggerKeys : int
		{
			/// <summary>
			/// These values are passed to oHotKey as key codes. 13 is the Enter key code, and None
			/// (0) registers no trigger.
			/// </summary>
			Enter = 13,
			Scan = 42,
			None = 0,
		}

		#endregion
	}
}
