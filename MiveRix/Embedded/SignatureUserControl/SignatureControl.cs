/*
 * Captures a handwritten signature as strokes of points and shows it on a Windows Forms control.
 * MouseDown starts the current segment, MouseMove adds points and draws them straight into an
 * off-screen bitmap, and MouseUp moves the segment into the list of finished segments and raises
 * SignatureUpdate. CreateMemoryBitmap builds that bitmap lazily on paint by layering the logo,
 * border, horizontal line, guide, overlay text, prompt and every stroke, rotating the result 180
 * degrees if asked. Property setters and Refresh throw the bitmap away so the next paint rebuilds
 * it. GetRawData and SetRawData turn the strokes into a flat integer stream and back; SaveVector,
 * LoadVector and SaveImage build on that stream.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.IO;
using System.Drawing.Imaging;

namespace MiveRix.Embedded.SignatureUserControl
{
    public class SignatureControl : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// Fraction of the control width used for the horizontal line when HorizLineSize.Width is
        /// negative; a 200-pixel-wide control gets a 180-pixel line.
        /// </summary>
        const float DEFAULT_HORIZLINE_WIDTH = 0.9F;
        /// <summary>
        /// Fraction of the control height where the line sits by default. The guide and prompt also
        /// use it, so on a 100-pixel-high control all three are placed around y = 65.
        /// </summary>
        const float DEFAULT_HORIZLINE_Y = 0.65F;
        /// <summary>
        /// Line thickness in pixels used when HorizLineSize.Height is negative.
        /// </summary>
        const int DEFAULT_HORIZLINE_HEIGHT = 2;
        /// <summary>
        /// Gap in pixels between the overlay text and the control edges it is aligned to.
        /// </summary>
        const int DEFAULT_Prompt_MARGIN = 5;
        /// <summary>
        /// Vertical gap added below the line's position before the prompt text is drawn.
        /// </summary>
        const int TEXT_MARGIN = 5;

        [DllImport("coredll.dll", SetLastError = true)]
        private static extern bool GetMouseMovePoints(
            Point[] pptBuf, uint nBufPoints, out uint pnPointsRetrieved);

        /// <summary>
        /// Designer container, disposed only when it was created.
        /// </summary>
        private System.ComponentModel.Container components = null;
        private Color _BorderColor;
        private int _BorderWidth;
        /// <summary>
        /// A coordinate of -1 picks the default placement. Any other negative value is an offset
        /// from the right or bottom edge.
        /// </summary>
        private Point _HorizLineLocation;
        /// <summary>
        /// A negative width or height picks DEFAULT_HORIZLINE_WIDTH or DEFAULT_HORIZLINE_HEIGHT
        /// when the bitmap is built.
        /// </summary>
        private Size _HorizLineSize;
        private bool _HorizLineVisible;
        /// <summary>
        /// Length in pixels. IsValidSignature squares it and compares the result with sums of
        /// squared step lengths.
        /// </summary>
        private float _MinSigLength;
        /// <summary>
        /// Decides where the overlay text goes in CreateMemoryBitmap; TopLeft falls through the
        /// switch and keeps both margins.
        /// </summary>
        private Alignment _OverlayAlignment;
        private string _OverlayText;
        private Color _PenColor;
        private int _PenWidth;
        /// <summary>
        /// Text drawn below the line while no stroke exists, or always when _PromptShowAlways is
        /// set.
        /// </summary>
        private string _Prompt;
        private Font _PromptFont;
        /// <summary>
        /// Same convention as _HorizLineLocation, but -1 for Y places the prompt TEXT_MARGIN below
        /// the default line height.
        /// </summary>
        private Point _PromptLocation;
        private bool _PromptShowAlways;
        //Signature Segment
        private ArrayList curSegment;
        /// <summary>
        /// Pen for every stroke, live and rebuilt. The PenColor and PenWidth setters replace it so
        /// later drawing uses the new values.
        /// </summary>
        private Pen penSig;
        /// <summary>
        /// Graphics bound to sigBitmap. The mouse handlers draw live strokes through it, so it must
        /// be recreated whenever sigBitmap is replaced.
        /// </summary>
        private Graphics sg;
        /// <summary>
        /// Null means stale; the next OnPaint rebuilds it through CreateMemoryBitmap.
        /// </summary>
        private Bitmap sigBitmap;
        /// <summary>
        /// Finished strokes, each stored as a Point[] snapshot. In upside-down mode the points are
        /// stored already mirrored through the control centre.
        /// </summary>
        private ArrayList sigSegments;
        private bool bShowOverlayText;
        /// <summary>
        /// When set, the finished backing image is rotated 180 degrees and input points are
        /// mirrored before they are stored.
        /// </summary>
        private bool _DrawUpsideDown;
        /// <summary>
        /// Guide text is drawn only when this is set. Its location follows the -1/negative
        /// convention, with -1 lining it up with the start of the line.
        /// </summary>
        private bool _GuideVisible;
        private string _GuideText;
        private Font _GuideFont;
        private Color _GuideColor;
        private Point _GuideLocation;
        /// <summary>
        /// The logo is drawn only when this is set and _Logo is not null.
        /// </summary>
        private bool _LogoVisible;
        private Image _Logo;
        private Point _LogoLocation;

        //Signature update notification
        public event System.EventHandler SignatureUpdate;
        // Native imaging library
        [DllImport("imgApi.dll", SetLastError = true)]
        private static extern int imgGetDllRevision(String version);
        /// <summary>
        /// Native save routine. It receives the GetRawData stream, the ImgFormat ordinal, the pen
        /// colour packed by RGB, and the pen width; SaveImage returns its result unchanged.
        /// </summary>
        [DllImport("imgApi.dll", SetLastError = true)]
        private static extern int imgSigSave(String filename, int format, int compression,
                                             byte[] PointData,
                                             String OverlayText, int fUpsideDown, int penColor, int penWidth);

        /// <summary>
        /// Nine-point-style placement for the overlay text, limited to the top and bottom rows.
        /// </summary>
        public enum Alignment
        {
            TopLeft,
            TopCenter,
            TopRight,
            BottomLeft,
            BottomCenter,
            BottomRight
        }

        /// <summary>
        /// Passed to the native save as its integer value, so reordering the members changes what
        /// the library receives.
        /// </summary>
        public enum ImgFormat
        {
            IMG_JPG,
            IMG_PNG,
            IMG_BMP
        }

        private enum IntType
        {
            INT16,
            INT32
        } ;

        /// <summary>
        /// Managed copy of a font description backed by a native buffer from SigCapMemory. The
        /// fields reach the buffer only through the two Marshal methods.
        /// </summary>
        private class LOGFONT
        {
            /// <summary>
            /// Character count reserved for the face name. Sizing and both marshalling directions
            /// all use it, so they stay in step.
            /// </summary>
            public static int LF_FACESIZE = 33;
            /// <summary>
            /// Byte size of the native buffer, computed before allocation.
            /// </summary>
            private int dwSize;
            public byte lfCharSet;
            public byte lfClipPrecision;
            public int lfEscapement;
            public string lfFaceName;
            public int lfHeight;
            public byte lfItalic;
            public int lfOrientation;
            public byte lfOutPrecision;
            public byte lfPitchAndFamily;
            public byte lfQuality;
            public byte lfStrikeOut;
            public byte lfUnderline;
            public int lfWeight;
            public int lfWidth;
            /// <summary>
            /// Start of the native buffer; the finalizer frees it.
            /// </summary>
            public IntPtr structPtr;

            /// <summary>
            /// The buffer is allocated before any field is set, and a zero pointer throws a
            /// SignatureException. Bool flags are stored as 1 or 0 bytes. Nothing is written to
            /// native memory until MarshalToUnManaged runs.
            /// </summary>
            public LOGFONT(int Height, int Width, int Escapement, int Orientation, int Weight, bool Italic, bool Underline, bool StrikeOut, byte CharSet, byte OutPrecision, byte ClipPrecision, byte Quality, byte PitchAndFamily, string FaceName)
            {
                dwSize = CalcStructSize();
                structPtr = SigCapMemory.AllocHLocal(dwSize);
                if (structPtr == System.IntPtr.Zero)
                {
                    throw new SignatureException(SignatureException.SigResult.sigMemoryError, "Can't create " + this.ToString() + ": Insufficient memory");
                }

                lfHeight = Height;
                lfWidth = Width;
                lfEscapement = Escapement;
                lfOrientation = Orientation;
                lfWeight = Weight;
                lfItalic = (Italic) ? (byte)1 : (byte)0;
                lfUnderline = (Underline) ? (byte)1 : (byte)0;
                lfStrikeOut = (StrikeOut) ? (byte)1 : (byte)0;
                lfCharSet = CharSet;
                lfOutPrecision = OutPrecision;
                lfClipPrecision = ClipPrecision;
                lfQuality = Quality;
                lfPitchAndFamily = PitchAndFamily;
                lfFaceName = FaceName;


            }

            /// <summary>
            /// Adds one AddAlignInt call for each of the thirteen numeric fields and a string slot
            /// of LF_FACESIZE, then rounds the total with AlignStructSize. The result has to match
            /// the layout that both Marshal methods walk.
            /// </summary>
            private int CalcStructSize()
            {
                int BufferSize = 0;

                SigCapMemory.AddAlignInt(ref BufferSize, 1);
                SigCapMemory.AddAlignInt(ref BufferSize, 1);
                SigCapMemory.AddAlignInt(ref BufferSize, 1);
                SigCapMemory.AddAlignInt(ref BufferSize, 1);
                SigCapMemory.AddAlignInt(ref BufferSize, 1);
                SigCapMemory.AddAlignInt(ref BufferSize, 1);
                SigCapMemory.AddAlignInt(ref BufferSize, 1);
                SigCapMemory.AddAlignInt(ref BufferSize, 1);
                SigCapMemory.AddAlignInt(ref BufferSize, 1);
                SigCapMemory.AddAlignInt(ref BufferSize, 1);
                SigCapMemory.AddAlignInt(ref BufferSize, 1);
                SigCapMemory.AddAlignInt(ref BufferSize, 1);
                SigCapMemory.AddAlignInt(ref BufferSize, 1);
                SigCapMemory.AddAlignString(ref BufferSize, LF_FACESIZE);

                SigCapMemory.AlignStructSize(ref BufferSize);

                return BufferSize;


            }

            /// <summary>
            /// The pointer is passed by ref so SigCapMemory can free it and update the field.
            /// </summary>
            ~LOGFONT()
            {
                SigCapMemory.FreeHLocal(ref structPtr);
            }

            /// <summary>
            /// Walks a copy of structPtr so the field keeps pointing at the start of the buffer.
            /// Reads the fields in the same order CalcStructSize and MarshalToUnManaged use;
            /// changing the order in one place alone would mismatch the fields.
            /// </summary>
            public void MarshalFromUnManaged()
            {
                IntPtr tempPtr = structPtr;

                SigCapMemory.PumpFromBuffer(ref tempPtr, ref lfHeight);
                SigCapMemory.PumpFromBuffer(ref tempPtr, ref lfWidth);
                SigCapMemory.PumpFromBuffer(ref tempPtr, ref lfEscapement);
                SigCapMemory.PumpFromBuffer(ref tempPtr, ref lfOrientation);
                SigCapMemory.PumpFromBuffer(ref tempPtr, ref lfWeight);
                SigCapMemory.PumpFromBuffer(ref tempPtr, ref lfItalic);
                SigCapMemory.PumpFromBuffer(ref tempPtr, ref lfUnderline);
                SigCapMemory.PumpFromBuffer(ref tempPtr, ref lfStrikeOut);
                SigCapMemory.PumpFromBuffer(ref tempPtr, ref lfCharSet);
                SigCapMemory.PumpFromBuffer(ref tempPtr, ref lfOutPrecision);
                SigCapMemory.PumpFromBuffer(ref tempPtr, ref lfClipPrecision);
                SigCapMemory.PumpFromBuffer(ref tempPtr, ref lfQuality);
                SigCapMemory.PumpFromBuffer(ref tempPtr, ref lfPitchAndFamily);
                SigCapMemory.PumpFromBuffer(ref tempPtr, ref lfFaceName, LF_FACESIZE);

            }

            /// <summary>
            /// Mirror of MarshalFromUnManaged. It writes the same fields in the same order through
            /// a moving copy of the pointer.
            /// </summary>
            public void MarshalToUnManaged()
            {

                IntPtr tempPtr = structPtr;

                SigCapMemory.PumpToBuffer(ref tempPtr, lfHeight);
                SigCapMemory.PumpToBuffer(ref tempPtr, lfWidth);
                SigCapMemory.PumpToBuffer(ref tempPtr, lfEscapement);
                SigCapMemory.PumpToBuffer(ref tempPtr, lfOrientation);
                SigCapMemory.PumpToBuffer(ref tempPtr, lfWeight);
                SigCapMemory.PumpToBuffer(ref tempPtr, lfItalic);
                SigCapMemory.PumpToBuffer(ref tempPtr, lfUnderline);
                SigCapMemory.PumpToBuffer(ref tempPtr, lfStrikeOut);
                SigCapMemory.PumpToBuffer(ref tempPtr, lfCharSet);
                SigCapMemory.PumpToBuffer(ref tempPtr, lfOutPrecision);
                SigCapMemory.PumpToBuffer(ref tempPtr, lfClipPrecision);
                SigCapMemory.PumpToBuffer(ref tempPtr, lfQuality);
                SigCapMemory.PumpToBuffer(ref tempPtr, lfPitchAndFamily);
                SigCapMemory.PumpToBuffer(ref tempPtr, lfFaceName, LF_FACESIZE);

            }

        }

        /// <summary>
        /// The bitmap is deleted before its Graphics and the pen are disposed; all three are
        /// released only on an explicit dispose.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            if (disposing)
            {
                // The backing bitmap, its Graphics and the signature pen belong to the control.
                DeleteMemoryBitmap();
                if (sg != null)
                    sg.Dispose();
                penSig.Dispose();
            }
            base.Dispose(disposing);
        }

        //Clear static background image to force a redraw
        public override void Refresh()
        {
            // Every property setter, OnResize, Clear and SetRawData go through here, so the paint
            // that base.Refresh triggers rebuilds every layer from the current settings.
            this.DeleteMemoryBitmap();
            base.Refresh();
        }

        /*Component Designer generated code
        *Required method for Designer support - do not modify
        *the contents of this method with the code editor
        */
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = Color.FromArgb(255, 255, 192);
            this.Name = "SignatureControl";
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.OnPaint);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.OnMouseMove);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnMouseDown);
            this.Resize += new System.EventHandler(this.OnResize);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnMouseUp);
            this.ResumeLayout(false);
        }
        /*
        * Default constructor - light yellow background, black pen of width 2,
        * prompt and overlay text "Sign above the line".
        */
        public SignatureControl()
            : base()
        {
            // The lists are created before anything else because painting and validation read
            // them.
            curSegment = new System.Collections.ArrayList();
            sigSegments = new System.Collections.ArrayList();
            // Set to defaults
            _BorderColor = Color.Black;
            _PenColor = Color.Black;
            _PenWidth = 2;
            _BorderWidth = 1;
            // With the default of 20, a segment needs squared step lengths adding up to at least
            // 400 to count as valid.
            _MinSigLength = 20;
            // (-1, -1) selects the default centred position under CreateMemoryBitmap's rules.
            _HorizLineLocation = new Point(-1, -1);
            // A width of -1 means 90 percent of the control width at draw time; the height is two
            // pixels.
            _HorizLineSize = new Size(-1, 2);
            _HorizLineVisible = true;
            _Prompt = "Sign above the line";
            _PromptLocation = new Point(-1, -1);
            _PromptFont = new Font("Microsoft Sans Serif", 10, FontStyle.Regular | FontStyle.Bold | FontStyle.Italic);
            _OverlayAlignment = Alignment.TopRight;
            _OverlayText = "Sign above the line";
            bShowOverlayText = true;
            InitializeComponent();
            // The pen is built after the colour and width fields are set, because the PenColor and
            // PenWidth setters dispose the existing pen.
            penSig = new Pen(_PenColor, _PenWidth);
            BackColor = Color.FromArgb(255, 255, 192);

            //Signature Guide
            _GuideVisible = false;
            // The guide and logo are off by default. Their -1 locations select computed positions
            // once they are turned on.
            _GuideText = "X";
            _GuideFont = new Font("Tahoma", 20, FontStyle.Regular);
            _GuideColor = Color.Red;
            _GuideLocation = new Point(-1, -1);

            //Signature logo
            _LogoVisible = false;
            _Logo = null;
            _LogoLocation = new Point(-1, -1);
        }

        /// <summary>
        /// Builds a control with all defaults, then sets its position and size.
        /// </summary>
        public SignatureControl(Rectangle bounds)
            : this()
        {
            // Setting Bounds after the defaults lets a size change trigger OnResize, which
            // discards the bitmap.
            Bounds = bounds;
        }

        // Adds the current segment to the signature segments
        private void AddCurSegment()
        {
            // Copies the boxed points into a Point[] so the stored stroke is unaffected when
            // curSegment is cleared later. An empty segment adds nothing, and curSegment itself is
            // left as it is.
            if (curSegment.Count != 0)
            {
                Point[] curSarray = new Point[curSegment.Count];
                for (int i = 0; i < curSegment.Count; i++)
                {
                    curSarray[i] = (Point)(curSegment[i]);
                }
                sigSegments.Add(curSarray);
            }
        }


        // Clears the captured signature
        public void Clear()
        {
            // Both lists are emptied before the refresh, so the rebuilt bitmap shows the prompt
            // again; listeners are notified after that.
            curSegment.Clear();
            sigSegments.Clear();
            this.Refresh();
            this.RaiseSignatureUpdate();
        }

        // Create & initialize the backing store for the signature.
        private void CreateMemoryBitmap()
        {

            // Rebuilds only when the bitmap was discarded. Otherwise the existing bitmap, with its
            // live strokes, is reused as it is.
            if (sigBitmap == null)
            {
                // The old Graphics still refers to the previous bitmap, so it is disposed before
                // the new bitmap replaces it.
                if (sg != null)
                    sg.Dispose();
                // The bitmap matches the control size at paint time; OnResize forces a rebuild
                // whenever that size changes.
                sigBitmap = new Bitmap(this.Width, this.Height);
                sg = Graphics.FromImage(sigBitmap);
                SolidBrush solidBrush = new SolidBrush(this.BackColor);
                sg.FillRectangle(solidBrush, 0, 0, sigBitmap.Width, sigBitmap.Height);
                solidBrush.Dispose();

                //Draw the logo FIRST so that it is on the bottom.
                if (_LogoVisible && _Logo != null)
                {
                    //Get the location

                    int x = _LogoLocation.X;
                    int y = _LogoLocation.Y;

                    // X of -1 centres the logo. Other negatives count from the right edge: on a
                    // 240-wide control an X of -50 gives 190.
                    if (x < 0)
                    {
                        if (x == -1)
                            x = (this.Width - _Logo.Width) / 2;
                        else
                            x = this.Width + x;
                    }
                    // Y of -1 centres the logo within the top 35 percent. A 100-high control with
                    // a 20-high logo gives y = (35 - 20) / 2 = 7.
                    if (y < 0)
                    {
                        if (y == -1)
                            y = ((int)(this.Height * 0.35F) - _Logo.Height) / 2;
                        else
                            y = this.Height + y;
                    }

                    sg.DrawImage(_Logo, x, y);

                }

                //Border
                if (_BorderWidth > 0)
                {
                    // The rectangle is drawn one pixel in from the right and bottom so its edges
                    // stay inside the bitmap; a width of 0 skips the border.
                    Pen penBorder = new Pen(_BorderColor, _BorderWidth);
                    sg.DrawRectangle(penBorder, 0, 0, Size.Width - 1, Size.Height - 1);
                    penBorder.Dispose();
                }
                //Horiz
                if (_HorizLineVisible == true)
                {
                    //Get X Y
                    int x = _HorizLineLocation.X;
                    int y = _HorizLineLocation.Y;
                    int width = _HorizLineSize.Width;
                    int height = _HorizLineSize.Height;
                    // The line is filled in ForeColor, as a rectangle whose height is its
                    // thickness.
                    SolidBrush solidBrushFG = new SolidBrush(this.ForeColor);

                    //Check Width Height
                    if (height < 0)
                        height = DEFAULT_HORIZLINE_HEIGHT;
                    // Width 200 with a negative line width gives 180.
                    if (width < 0)
                        width = (int)(Width * DEFAULT_HORIZLINE_WIDTH);

                    // X of -1 centres the line: (200 - 180) / 2 = 10. An X of -30 starts it at
                    // 170.
                    if (x < 0)
                    {
                        if (x == -1)
                            x = (Width - width) / 2;
                        else
                            x = Width + x;
                    }
                    // Y of -1 puts the line at 65 percent of the height, so 65 on a 100-high
                    // control; a Y of -20 puts it at 80.
                    if (y < 0)
                    {
                        if (y == -1)
                            y = (int)(Height * DEFAULT_HORIZLINE_Y);
                        else
                            y = Height + y;
                    }

                    sg.FillRectangle(solidBrushFG, x, y, width, height);
                    solidBrushFG.Dispose();
                }

                //Guide

                if (_GuideVisible == true)
                {

                    int x = _GuideLocation.X;
                    int y = _GuideLocation.Y;

                    SolidBrush solidbrushguide = new SolidBrush(_GuideColor);

                    SizeF sizGuide = sg.MeasureString(_GuideText, _GuideFont);

                    // X of -1 starts the guide where the line starts. When the line's own X is
                    // negative, the centred line start is computed the same way as for the line.
                    if (x < 0)
                    {
                        //Align with the start of the line
                        if (x == -1)
                        {
                            x = _HorizLineLocation.X;
                            if (x < 0)
                            {
                                int width = _HorizLineSize.Width;
                                if (width < 0)
                                    width = (int)(Width * DEFAULT_HORIZLINE_WIDTH);
                                x = (Width - width) / 2;
                            }
                        }
                        else //Offset from the right edge
                            x = Width + x;
                    }


                    // Y of -1 places the guide's text box just above the default line height:
                    // height 100 and text height 30 give y = 35. Other negatives count up from the
                    // bottom edge, less the text height.
                    if (y < 0)
                    {
                        //Above The Line
                        if (y == -1)
                        {
                            y = (int)(Height * DEFAULT_HORIZLINE_Y - sizGuide.Height);
                        }
                        else //Offset from the bottom edge
                            y = Height + y - (int)sizGuide.Height;
                    }

                    sg.DrawString(_GuideText, _GuideFont, solidbrushguide, x, y);
                    solidbrushguide.Dispose();

                }

                //Overlay
                if (bShowOverlayText && _OverlayText != "")
                {
                    // Start at the top-left margin; the switch overrides x or y for the other
                    // alignments. The overlay uses the control's Font, not PromptFont.
                    int x = DEFAULT_Prompt_MARGIN;
                    int y = DEFAULT_Prompt_MARGIN;
                    SolidBrush promptBrushFG = new SolidBrush(this.ForeColor);
                    SizeF size = sg.MeasureString(_OverlayText, this.Font);
                    // For example, TopRight on a 240-wide control with 100-wide text gives x = 240
                    // - 100 - 5 = 135.
                    switch (_OverlayAlignment)
                    {
                        case Alignment.TopCenter:
                            x = (this.Width - (int)size.Width) / 2;
                            break;
                        case Alignment.TopRight:
                            x = this.Width - (int)size.Width - DEFAULT_Prompt_MARGIN;
                            break;
                        case Alignment.BottomLeft:
                            y = this.Height - (int)size.Height - DEFAULT_Prompt_MARGIN;
                            break;
                        case Alignment.BottomCenter:
                            x = (this.Width - (int)size.Width) / 2;
                            y = this.Height - (int)size.Height - DEFAULT_Prompt_MARGIN;
                            break;
                        case Alignment.BottomRight:
                            x = this.Width - (int)size.Width - DEFAULT_Prompt_MARGIN;
                            y = this.Height - (int)size.Height - DEFAULT_Prompt_MARGIN;
                            break;
                    }
                    sg.DrawString(_OverlayText, this.Font, promptBrushFG, x, y);
                    promptBrushFG.Dispose();
                }

                //Line Prompt
                bool bDrawn = (sigSegments.Count > 0) || (curSegment.Count > 0);
                // The prompt disappears once any stroke, finished or in progress, exists, unless
                // PromptShowAlways keeps it.
                if (!bDrawn || _PromptShowAlways == true)
                {
                    int x = _PromptLocation.X;
                    int y = _PromptLocation.Y;
                    SolidBrush promptBrushFG = new SolidBrush(this.ForeColor);
                    SizeF size = sg.MeasureString(_Prompt, _PromptFont);
                    // X of -1 centres the measured prompt text; other negatives count from the
                    // right edge.
                    if (x < 0)
                    {
                        if (x == -1)
                            x = (Width - (int)size.Width) / 2;
                        else
                            x = Width + x;
                    }
                    // Y of -1 puts the prompt 5 pixels below 65 percent of the height, so 70 on a
                    // 100-high control. Other negatives count from the bottom, plus TEXT_MARGIN.
                    if (y < 0)
                    {
                        if (y == -1)
                            y = (int)(Height * DEFAULT_HORIZLINE_Y + TEXT_MARGIN);
                        else
                            y = Height + y + TEXT_MARGIN;
                    }
                    sg.DrawString(_Prompt, _PromptFont, promptBrushFG, x, y);
                    promptBrushFG.Dispose();
                }
                //Get Sig
                if (bDrawn)
                {
                    // Each stored stroke is drawn as a polyline, so a one-point array draws
                    // nothing; OnMouseUp turns taps into two points for this reason.
                    foreach (Point[] pointArray in sigSegments)
                    {
                        for (int i = 1; i < pointArray.GetLength(0); i++)
                        {
                            sg.DrawLine(penSig, pointArray[i - 1].X, pointArray[i - 1].Y, pointArray[i].X, pointArray[i].Y);
                        }
                    }
                    // The in-progress stroke is also drawn, so a rebuild during a stroke keeps
                    // what was already drawn.
                    for (int i = 1; i < curSegment.Count; i++)
                    {
                        Point p0 = (Point)(curSegment[i - 1]);
                        Point p1 = (Point)(curSegment[i]);
                        sg.DrawLine(penSig, p0.X, p0.Y, p1.X, p1.Y);
                    }
                }


                // Flip image upside-down if required

                if (_DrawUpsideDown)
                {
                    // The flip happens after every layer is drawn, so the whole backing image is
                    // rotated 180 degrees. The Graphics is recreated on the new bitmap so later
                    // live strokes land on it; the unflipped bitmap and its Graphics are released.
                    Bitmap flipped = FlipImage(sigBitmap);
                    sg.Dispose();
                    sigBitmap.Dispose();
                    sigBitmap = flipped;
                    sg = Graphics.FromImage(sigBitmap);
                }



            }
        }

        /// <summary>
        /// Produces a new bitmap rotated 180 degrees. Both bitmaps are locked as 32-bit ARGB, and
        /// the pixel at (row, col) is copied to (lastrow - row, lastcol - col). On a 4x3 image,
        /// pixel (0,0) ends up at row 2, column 3.
        /// </summary>
        private unsafe Bitmap FlipImage(Bitmap originalBitmap)
        {
            Bitmap mirrorBitmap = new Bitmap(originalBitmap.Width, originalBitmap.Height);

            int width = originalBitmap.Width, height = originalBitmap.Height;
            int lastcol = width - 1, lastrow = height - 1;

            BitmapData myBitmapData
                = originalBitmap.LockBits(new Rectangle(0, 0, width, height),
                                          ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            BitmapData mirrorBitmapData
                = mirrorBitmap.LockBits(new System.Drawing.Rectangle(0, 0,
                        mirrorBitmap.Width, mirrorBitmap.Height),
                    ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);

            // Each pixel is read and written as one int, and a row is indexed as row * width ints.
            int* myScan0 = (int*)myBitmapData.Scan0.ToPointer();
            int* mirrorScan0 = (int*)mirrorBitmapData.Scan0.ToPointer();

            int myScan0RowIndex;
            int mirrorScan0RowIndex;

            for (int row = 0; row < height; ++row)
            {
                myScan0RowIndex = row * width;
                mirrorScan0RowIndex = (lastrow - row) * width;

                for (int col = 0; col < width; ++col)
                {
                    mirrorScan0[mirrorScan0RowIndex + lastcol - col]
                          = myScan0[myScan0RowIndex + col];
                }
            }

            // Both locks are released before returning. The caller owns the new bitmap and
            // disposes the original itself.
            originalBitmap.UnlockBits(myBitmapData);
            mirrorBitmap.UnlockBits(mirrorBitmapData);

            return mirrorBitmap;

        }

        // Delete create signature control bitmap so it can be rebuilt.
        private void DeleteMemoryBitmap()
        {
            // Only the bitmap is released here. Its Graphics is disposed by CreateMemoryBitmap
            // before a new bitmap is made.
            if (sigBitmap != null)
            {
                sigBitmap.Dispose();
                sigBitmap = null;
            }
        }

        // Allows retrieval of raw bitmap data without save/restore to files
        public byte[] GetRawData()
        {
            // Layout is ints: width, height, segment count, then for each segment its point count
            // followed by x,y pairs. One segment of two points gives 3 + 1 + 4 = 8 ints, or 32
            // bytes. The in-progress stroke is added for the duration of the call.
            bool bLastSegment = false;
            System.IO.MemoryStream memStream = new System.IO.MemoryStream();
            if (curSegment.Count > 0)
            {
                bLastSegment = true;
                AddCurSegment();
            }
            StreamInt(memStream, Width);
            StreamInt(memStream, Height);
            StreamInt(memStream, sigSegments.Count);
            foreach (Point[] pointArray in sigSegments)
            {
                // Point count first, so a reader knows how many pairs follow.
                StreamInt(memStream, pointArray.GetLength(0));
                foreach (Point p in pointArray)
                {
                    StreamInt(memStream, p.X);
                    StreamInt(memStream, p.Y);
                }
            }
            if (bLastSegment)
            {
                // Removes the stroke added at the start, so the capture state is the same as
                // before the call.
                sigSegments.RemoveAt(sigSegments.Count - 1);
            }
            return memStream.ToArray();
        }

        // Raw data of the current segment from the given point on
        private byte[] GetRawData_CurSegment(int start_point)
        {
            // Same layout as GetRawData, with exactly one segment made of curSegment from
            // start_point on. Ten points with start_point 7 give a count of 3.
            System.IO.MemoryStream memStream = new System.IO.MemoryStream();
            StreamInt(memStream, Width);
            StreamInt(memStream, Height);
            StreamInt(memStream, 1);
            StreamInt(memStream, curSegment.Count - start_point);

            for (int i = start_point; i < curSegment.Count; i++)
            {
                Point p = (Point)curSegment[i];
                StreamInt(memStream, p.X);
                StreamInt(memStream, p.Y);
            }

            return memStream.ToArray();
        }

        // Checks whether there is a valid signature based on: Length, ...
        private bool IsValidSignature()
        {
            // Per finished segment, the squared step lengths are added up and compared with
            // MinSigLength squared; one segment reaching it is enough. Steps of (10,0) four times
            // give 400, which meets the default. No segments gives false, and the in-progress
            // stroke is not counted.
            int minLengthSquared = (int)(this._MinSigLength * this._MinSigLength);
            foreach (Point[] curPoints in sigSegments)
            {
                int segLong = 0;
                for (int i = 1; i < curPoints.GetLength(0); i++)
                {
                    int deltaX = curPoints[i].X - curPoints[i - 1].X;
                    int deltaY = curPoints[i].Y - curPoints[i - 1].Y;
                    segLong += deltaX * deltaX + deltaY * deltaY;
                }
                if (segLong >= minLengthSquared)
                {
                    return true;
                }
            }
            return false;
        }

        // Load vector data from file to rebuild signature
        public bool LoadVector(string filename)
        {
            FileStream f = null;
            try
            {
                f = new FileStream(filename, FileMode.Open, FileAccess.Read);
                // The size of an Int16 is two bytes: the length prefix SaveVector writes. The next
                // read takes exactly that many raw-data bytes.
                byte[] byteArray = new byte[Marshal.SizeOf(System.Int16.MaxValue)];
                f.Read(byteArray, 0, Marshal.SizeOf(System.Int16.MaxValue));
                UInt16 size = BitConverter.ToUInt16(byteArray, 0);
                byte[] passArray = new byte[size];
                f.Read(passArray, 0, size);
                // Rejected data is turned into an exception and caught below. Every failure other
                // than a missing file is reported as an invalid vector file, so success is the
                // only path to true.
                if (!SetRawData(passArray))
                {
                    throw (new Exception());
                }
            }
            catch (Exception e)
            {
                if (e is System.IO.FileNotFoundException)
                {
                    throw (new Exception(String.Format("File {0} Not Found", filename)));
                }
                else
                {
                    throw (new Exception(String.Format("File {0} Is Not A Valid Vector File", filename)));
                }
            }
            finally
            {
                // The stream is closed whether the load succeeded or threw.
                if (f != null)
                {
                    f.Close();
                }
            }
            return true;
        }

        // Start new signature segment
        private void OnMouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // In upside-down mode the point is mirrored through the centre: a 240x100 control
            // clicked at (40,10) stores (200,90).
            Point curP;
            if (!_DrawUpsideDown)
            {
                curP = new Point(e.X, e.Y);

            }
            else
            {
                curP = new Point(this.Width - e.X, this.Height - e.Y);
            }

            // A press always starts a fresh segment; any points left in curSegment are dropped.
            curSegment.Clear();
            curSegment.Add(curP);
            // Only the first stroke forces a rebuild, which makes the prompt disappear; later
            // strokes draw incrementally.
            if (!_PromptShowAlways && Segments.Count == 0)
            {
                this.Refresh();
            }
        }

        // Create next signature point
        private void OnMouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Redraw the sig going-forward so that we do not need to redraw the
            // entire siganture, just the part being added.
            // This is important because it allows the Pen width to be changed
            // dynamically and substantially improve performance when drawing a complicate
            // signature.
            if ((e.Button) == MouseButtons.Left)
            {


                // With no current segment, the move is handled as a press and nothing is drawn
                // yet.
                if (curSegment.Count == 0)
                {
                    // Special Case catches missed MouseDown events due to having a stylus
                    // down as a new signature is being processed.
                    this.OnMouseDown(sender, e);
                    return;
                }

                // Index of the last point before the new one is added.
                int pointCacheIndex = curSegment.Count - 1;

                if (!_DrawUpsideDown)
                {
                    curSegment.Add(new Point(e.X, e.Y));
                }
                else
                {
                    curSegment.Add(new Point(this.Width - e.X, this.Height - e.Y));
                }

                if (pointCacheIndex >= 0)
                {
                    // Stepping back one more redraws the previous step as well as the new one.
                    // With 5 points before the move, the loop draws 3→4 and 4→5.
                    if (pointCacheIndex > 0)
                    {
                        pointCacheIndex--;
                    }
                    Point pPrev = (Point)(curSegment[pointCacheIndex]);

                    int minY = pPrev.Y;
                    int minX = pPrev.X;
                    int maxX = minX;

                    int maxY = minY;

                    for (int i = pointCacheIndex + 1; i < curSegment.Count; i++)
                    {
                        Point p0 = (Point)(curSegment[i - 1]);

                        Point p1 = (Point)(curSegment[i]);

                        //When Draw UpSide Down, use special line drawing logic

                        if (!_DrawUpsideDown)
                        {
                            sg.DrawLine(penSig, p0.X, p0.Y, p1.X, p1.Y);

                        }
                        else
                        {
                            // Stored points are mirrored, and sg now sits on the flipped bitmap,
                            // so they are mirrored again to reach bitmap coordinates.
                            sg.DrawLine(penSig, this.Width - p0.X, this.Height - p0.Y, this.Width - p1.X, this.Height - p1.Y);

                        }

                        // Tracks the bounding box of the points drawn, in stored coordinates, for
                        // the invalidation below.
                        if (p1.X > maxX) maxX = p1.X;
                        if (p1.X < minX) minX = p1.X;
                        if (p1.Y > maxY) maxY = p1.Y;
                        if (p1.Y < minY) minY = p1.Y;
                    }
                    // Trim the updated area to avoid last point if slightly mis-plotted.
                    int sideMargin = (_PenWidth < 5) ? 5 : _PenWidth + 1;

                    // Clamping keeps the rectangle's left and top at zero or above: a minX of 2
                    // becomes 5, so left is 0.
                    if (minX < sideMargin)
                    {
                        minX = sideMargin;
                    }
                    if (minY < sideMargin)
                    {
                        minY = sideMargin;
                    }


                    if (!_DrawUpsideDown)
                    {
                        // For minX 50, maxX 60, minY 30, maxY 40 and margin 5, the rectangle is
                        // (45, 25, 20, 20).
                        Rectangle recToUpdate = new Rectangle(minX - sideMargin, minY - sideMargin,
                                                          maxX - minX + sideMargin * 2, maxY - minY + sideMargin * 2);
                        this.Invalidate(recToUpdate);
                    }
                    else //When Draw Upside down, we need to invalidate upside-down region
                    {
                        // The box is mirrored back to screen space. On a 240-wide control a maxX
                        // of 60 gives a left edge of 175, with the same size as the unmirrored
                        // box.
                        Rectangle recToUpdate = new Rectangle(this.Width - maxX - sideMargin, this.Height - maxY - sideMargin,
                                                          maxX - minX + sideMargin * 2, maxY - minY + sideMargin * 2);

                        System.Console.WriteLine(minX + "," + minY + " " + maxX + "," + maxY);

                        this.Invalidate(recToUpdate);

                    }

                }
            }
        }

        // Completes signature segment so that it is included in final output
        private void OnMouseUp(object sender, MouseEventArgs e)
        {
            // A tap becomes a three-pixel vertical line so it shows and survives serialization:
            // (50,50) is stored as (50,49)-(50,52).
            if (curSegment.Count == 1)
            { // edge case: Add 'dot' if signature is a single point
                Point p0 = (Point)(curSegment[0]);
                p0.Y -= 1;
                Point p1 = new Point(p0.X, p0.Y + 3);
                if (!_DrawUpsideDown)
                {
                    sg.DrawLine(penSig, p0.X, p0.Y, p1.X, p1.Y);
                }
                else
                {
                    sg.DrawLine(penSig, this.Width - p0.X, this.Height - p0.Y, this.Width - p1.X, this.Height - p1.Y);
                }
                curSegment.Clear();
                curSegment.Add(p0);
                curSegment.Add(p1);
            }
            // The stroke is committed before the list is cleared. The event fires even when no
            // segment was added.
            AddCurSegment();
            curSegment.Clear();
            RaiseSignatureUpdate();
            // Repaints everything inside the one-pixel border so the stored stroke appears.
            this.Invalidate(new Rectangle(1, 1, Width - 2, Height - 2));
        }


        // Paint signature control area from memory
        private void OnPaint(object sender, System.Windows.Forms.PaintEventArgs e)
        {
            // Rebuilds the bitmap only if it was discarded, then copies it to the screen whole.
            this.CreateMemoryBitmap();
            e.Graphics.DrawImage(sigBitmap, 0, 0);
        }

        // Redraw signature background on resize.
        private void OnResize(object sender, System.EventArgs e)
        {
            // Discards the bitmap so it is rebuilt at the new size.
            this.Refresh();
        }

        // Update signature background if container changes title. Useful for setting
        // the overlay text to user's name.
        protected override void OnTextChanged(System.EventArgs e)
        {
            // The Text property is also what SaveImage passes to the native save as overlay text.
            base.OnTextChanged(e);
            this.Refresh();
        }

        // Notification of signature update.
        private void RaiseSignatureUpdate()
        {
            // With no handlers attached, raising the event does nothing.
            if (this.SignatureUpdate != null)
            {
                this.SignatureUpdate(this, System.EventArgs.Empty);
            }
        }

        // Converts a color to a 0x00BBGGRR value.
        private int RGB(Color color)
        {
            // Red (255,0,0) packs to 255; blue (0,0,255) packs to 0xFF0000.
            return ((color.B << 16) + (color.G << 8) + (color.R));
        }

        // Saves signature as an image to the local file system.
        public int SaveImage(string filename, ImgFormat format, int compression)
        {
            bool fUpsideDown = false;
            // The raw data includes any stroke in progress. The control's Text is passed as the
            // overlay text, and the native return value goes back unchanged.
            return imgSigSave(filename, (int)format, compression, GetRawData(), Text, (fUpsideDown ? 1 : 0), RGB(_PenColor), _PenWidth);
        }

        // Saves signature as vector data on the local file system.
        public bool SaveVector(string filename)
        {
            FileStream f = null;
            bool result = true;
            try
            {
                // FileMode.Create replaces any existing file of that name.
                f = new FileStream(filename, FileMode.Create, FileAccess.Write);
                byte[] passArray = GetRawData();
                // The vector file is a 2-byte unsigned length prefix followed by the GetRawData
                // bytes. LoadVector reads it back in the same order.
                UInt16 size = checked((UInt16)passArray.GetLength(0));
                byte[] sizeBytes = System.BitConverter.GetBytes(size);
                // The two-byte prefix comes first, and LoadVector reads it first.
                f.Write(sizeBytes, 0, 2);
                f.Write(passArray, 0, size);
            }
            catch (Exception)
            {
                result = false;
                // Any failure, including the checked conversion overflowing when the raw data
                // exceeds 65535 bytes, is rethrown as a generic exception. The finally block still
                // closes the file.
                throw (new Exception(String.Format("The file {0} can't be created", filename)));
            }
            finally
            {
                if (f != null)
                {
                    f.Close();
                }
            }
            return result;
        }

        // Restore signature from saved raw data.
        public bool SetRawData(byte[] dataArray)
        {
            // Both lists are emptied first, and the control is resized to the stored width and
            // height before anything else is checked.
            System.IO.MemoryStream tmpStream = new System.IO.MemoryStream(dataArray);
            curSegment.Clear();
            sigSegments.Clear();
            Width = UnStreamInt(tmpStream);
            Height = UnStreamInt(tmpStream);
            int segmentCount = UnStreamInt(tmpStream);
            // Each segment needs at least one int, so the count cannot exceed the ints left: 20
            // remaining bytes allow at most 5. On rejection the lists stay empty and no event is
            // raised.
            if (segmentCount < 0 || segmentCount > (tmpStream.Length - tmpStream.Position) / sizeof(int))
            {
                return false;
            }

            for (int i = 0; i < segmentCount; i++)
            {
                int pointCount = UnStreamInt(tmpStream);
                // Each point takes 8 bytes, so 24 remaining bytes allow at most 3 points. This
                // bounds the array allocated below.
                if (pointCount < 0 || pointCount > (tmpStream.Length - tmpStream.Position) / (2 * sizeof(int)))
                {
                    return false;
                }
                Point[] pointArray = new Point[pointCount];
                for (int j = 0; j < pointCount; j++)
                {
                    pointArray[j].X = UnStreamInt(tmpStream);
                    pointArray[j].Y = UnStreamInt(tmpStream);
                }
                sigSegments.Add(pointArray);
            }
            // Rebuilds the display from the restored strokes, then notifies listeners.
            this.Refresh();
            RaiseSignatureUpdate();
            return true;
        }

        // Multi-Platform support
        private void StreamInt(System.IO.Stream stream, int x)
        {
            // Writes the four bytes of the int in the byte order BitConverter uses on this
            // platform.
            stream.Write(BitConverter.GetBytes(x), 0, Marshal.SizeOf(x));
        }

        // Multi-Platform support
        private int UnStreamInt(System.IO.Stream stream)
        {
            // Reads four bytes into a zeroed buffer. If fewer remain, the unread bytes stay zero,
            // so a short stream yields partial or zero values rather than an error.
            byte[] data = new byte[Marshal.SizeOf(System.Int32.MaxValue)];
            stream.Read(data, 0, Marshal.SizeOf(System.Int32.MaxValue));
            return BitConverter.ToInt32(data, 0);
        }

        /// <summary>
        /// The background fill is baked into the bitmap, so a colour change has to discard it.
        /// </summary>
        public override Color BackColor
        {
            get
            {
                return base.BackColor;
            }

            set
            {
                base.BackColor = value;
                this.Refresh();
            }
        }

        // Border color around outside edge of signature control
        public Color BorderColor
        {
            get
            {
                return _BorderColor;
            }
            set
            {
                _BorderColor = value;
                this.Refresh();
            }
        }

        // Border width around outside edge of signature control
        public int BorderWidth
        {
            get
            {
                return _BorderWidth;
            }
            set
            {
                // Accepts 0 to 32; 0 leaves out the border because CreateMemoryBitmap draws it
                // only for positive widths.
                if (value < 0 || value > 32)
                {
                    throw (new SignatureException(SignatureException.SigResult.sigInvalidArgument, "Border Width must be between 0 and 32"));
                }
                _BorderWidth = value;
                this.Refresh();
            }
        }

        /// <summary>
        /// This font draws the overlay text, so a change triggers a rebuild.
        /// </summary>
        public override Font Font
        {
            get
            {
                return base.Font;
            }

            set
            {
                base.Font = value;
                this.Refresh();
            }
        }

        /// <summary>
        /// ForeColor fills the line and draws the overlay and prompt text.
        /// </summary>
        public override Color ForeColor
        {
            get
            {
                return base.ForeColor;
            }

            set
            {
                base.ForeColor = value;
                this.Refresh();
            }
        }

        /// <summary>
        /// Follows the -1 / negative-offset convention. No range check is made here.
        /// </summary>
        public Point HorizLineLocation
        {
            get
            {
                return _HorizLineLocation;
            }

            set
            {
                _HorizLineLocation = value;
                this.Refresh();
            }
        }

        public Size HorizLineSize
        {
            get
            {
                return _HorizLineSize;
            }

            set
            {
                // Values below -1 are rejected; -1 in either dimension selects the default at draw
                // time.
                if (value.Width < -1 || value.Height < -1)
                {
                    throw (new SignatureException(SignatureException.SigResult.sigInvalidArgument,
                        "HorizLineSize Width & Height must be > 0 or -1"));
                }
                _HorizLineSize = value;
                this.Refresh();
            }
        }

        public bool HorizLineVisible
        {
            get
            {
                return _HorizLineVisible;
            }

            set
            {
                _HorizLineVisible = value;
                this.Refresh();
            }
        }

        /// <summary>
        /// Computed again on each read, from the finished segments only.
        /// </summary>
        public bool IsValid
        {
            get
            {
                return IsValidSignature();
            }
        }

        public float MinSigLength
        {
            get
            {
                return _MinSigLength;
            }

            set
            {
                // Must be positive. It affects validation only, so no refresh is needed.
                if (value <= 0)
                {
                    throw (new SignatureException(SignatureException.SigResult.sigInvalidArgument, "MinSigLength Value must be > 0"));
                }
                _MinSigLength = value;
            }
        }

        public Alignment OverlayAlignment
        {
            get
            {
                return _OverlayAlignment;
            }

            set
            {
                _OverlayAlignment = value;
                this.Refresh();
            }
        }

        public string OverlayText
        {
            get
            {
                return _OverlayText;
            }

            set
            {
                _OverlayText = value;
                this.Refresh();
            }
        }

        public Color PenColor
        {
            get
            {
                return _PenColor;
            }

            set
            {
                _PenColor = value;
                // The old pen is released and replaced. The refresh redraws every stored stroke in
                // the new colour.
                penSig.Dispose();
                penSig = new Pen(_PenColor, _PenWidth);
                this.Refresh();
            }
        }

        public int PenWidth
        {
            get
            {
                return _PenWidth;
            }

            set
            {
                // Accepts 1 to 20. The width also sets the repaint margin in OnMouseMove.
                if (value <= 0 || value > 20)
                {
                    throw (new SignatureException(SignatureException.SigResult.sigInvalidArgument, "PenWidth Value must be > 0 and <= 20"));
                }
                _PenWidth = value;
                penSig.Dispose();
                penSig = new Pen(_PenColor, _PenWidth);
                this.Refresh();
            }
        }

        public string Prompt
        {
            get
            {
                return _Prompt;
            }

            set
            {
                _Prompt = value;
                this.Refresh();
            }
        }

        public Font PromptFont
        {
            get
            {
                return _PromptFont;
            }

            set
            {
                _PromptFont = value;
                this.Refresh();
            }
        }

        /// <summary>
        /// While this is false, OnMouseDown refreshes on the first stroke so the prompt disappears.
        /// </summary>
        public bool PromptShowAlways
        {
            get
            {
                return _PromptShowAlways;
            }

            set
            {
                _PromptShowAlways = value;
                this.Refresh();
            }
        }

        public Point PromptLocation
        {
            get
            {
                return _PromptLocation;
            }

            set
            {
                _PromptLocation = value;
                this.Refresh();
            }
        }

        /// <summary>
        /// Exposes the live list of Point[] strokes. Setting it swaps the list that drawing,
        /// serialization and validation read, but it does not refresh or raise SignatureUpdate.
        /// </summary>
        public ArrayList Segments
        {
            get
            {
                return sigSegments;
            }

            set
            {
                sigSegments = value;
            }
        }

        public bool ShowOverlayText
        {
            get
            {
                return bShowOverlayText;
            }

            set
            {
                bShowOverlayText = value;
                this.Refresh();
            }
        }

        /// <summary>
        /// Points already stored are not transformed, so strokes captured in one mode are drawn
        /// again under the new mode's rotation.
        /// </summary>
        public bool DrawUpsideDown
        {
            get
            {
                return _DrawUpsideDown;
            }

            set
            {
                _DrawUpsideDown = value;
                this.Refresh();
            }
        }

        /// <summary>
        /// Turns on the guide text drawn above the line's default position.
        /// </summary>
        public bool ShowGuide
        {
            get
            {
                return _GuideVisible;
            }

            set
            {
                _GuideVisible = value;
                this.Refresh();
            }
        }

        public string GuideText
        {
            get
            {
                return _GuideText;
            }

            set
            {
                _GuideText = value;
                this.Refresh();
            }
        }

        public Color GuideColor
        {
            get
            {
                return _GuideColor;
            }

            set
            {
                _GuideColor = value;
                this.Refresh();
            }
        }

        public Font GuideFont
        {
            get
            {
                return _GuideFont;
            }

            set
            {
                _GuideFont = value;
                this.Refresh();
            }
        }

        public Point GuideLocation
        {
            get
            {
                return _GuideLocation;
            }

            set
            {
                _GuideLocation = value;
                this.Refresh();
            }
        }

        /// <summary>
        /// Drawn at its own pixel size as the bottom layer, and only while ShowLogo is set.
        /// </summary>
        public Image Logo
        {
            get
            {
                return _Logo;
            }

            set
            {
                _Logo = value;
                this.Refresh();
            }
        }

        /// <summary>
        /// -1 centres the logo horizontally and within the top 35 percent of the height; other
        /// negatives count from the right or bottom edge.
        /// </summary>
        public Point LogoLocation
        {
            get
            {
                return _LogoLocation;
            }

            set
            {
                _LogoLocation = value;
                this.Refresh();
            }
        }

        /// <summary>
        /// Both this flag and a non-null Logo are needed for the logo to be drawn.
        /// </summary>
        public bool ShowLogo
        {
            get
            {
                return _LogoVisible;
            }

            set
            {
                _LogoVisible = value;
                this.Refresh();
            }
        }
    }
}
