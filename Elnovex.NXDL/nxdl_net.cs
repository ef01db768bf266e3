/*
 * Holds the managed types for a geometry library that sits next to native Elnovex.XDL structures:
 * integer message ids, numeric-type limits, physical, geodetic and angle constants, an owner of an
 * 8-byte native hit-flag block, an angle held in radians, and a 2-D vector. XHitFlag is the only
 * type that allocates and frees native memory. It allocates through Module1.@new and frees through
 * Module1.delete, and it can hand out or swap its pointer through NativePtr. XAngle converts units
 * with the factors in XConstants, and its internal constructor copies the radian value out of a
 * native angle struct. XAngle and XVertex2d are mutable classes whose operators return new
 * instances, while their Normalize methods change the instance in place.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace Elnovex.NXDL
{
    /// <summary>
    /// Integer message ids grouped by range, with several names sharing one value: XWM_WININICHANGE
    /// and XWM_SETTINGCHANGE are both 26, XWM_KEYFIRST equals XWM_KEYDOWN, and XWM_KEYLAST equals
    /// XWM_UNICHAR (265). Because of this, a switch over these constants cannot list two aliases as
    /// separate cases.
    /// </summary>
    public class XWndMsg
    {
        public const int XWM_NULL = 0;
        public const int XWM_CREATE = 1;
        public const int XWM_DESTROY = 2;
        public const int XWM_MOVE = 3;
        public const int XWM_SIZE = 5;
        public const int XWM_ACTIVATE = 6;
        public const int XWM_SETFOCUS = 7;
        public const int XWM_KILLFOCUS = 8;
        public const int XWM_ENABLE = 10;
        public const int XWM_SETREDRAW = 11;
        public const int XWM_SETTEXT = 12;
        public const int XWM_GETTEXT = 13;
        public const int XWM_GETTEXTLENGTH = 14;
        public const int XWM_PAINT = 15;
        public const int XWM_CLOSE = 16;
        public const int XWM_QUERYENDSESSION = 17;
        public const int XWM_QUERYOPEN = 19;
        public const int XWM_ENDSESSION = 22;
        public const int XWM_QUIT = 18;
        public const int XWM_ERASEBKGND = 20;
        public const int XWM_SYSCOLORCHANGE = 21;
        public const int XWM_SHOWWINDOW = 24;
        public const int XWM_WININICHANGE = 26;
        public const int XWM_SETTINGCHANGE = 26;
        public const int XWM_DEVMODECHANGE = 27;
        public const int XWM_ACTIVATEAPP = 28;
        public const int XWM_FONTCHANGE = 29;
        public const int XWM_TIMECHANGE = 30;
        public const int XWM_CANCELMODE = 31;
        public const int XWM_SETCURSOR = 32;
        public const int XWM_MOUSEACTIVATE = 33;
        public const int XWM_CHILDACTIVATE = 34;
        public const int XWM_QUEUESYNC = 35;
        public const int XWM_GETMINMAXINFO = 36;
        public const int XWM_PAINTICON = 38;
        public const int XWM_ICONERASEBKGND = 39;
        public const int XWM_NEXTDLGCTL = 40;
        public const int XWM_SPOOLERSTATUS = 42;
        public const int XWM_DRAWITEM = 43;
        public const int XWM_MEASUREITEM = 44;
        public const int XWM_DELETEITEM = 45;
        public const int XWM_VKEYTOITEM = 46;
        public const int XWM_CHARTOITEM = 47;
        public const int XWM_SETFONT = 48;
        public const int XWM_GETFONT = 49;
        public const int XWM_SETHOTKEY = 50;
        public const int XWM_GETHOTKEY = 51;
        public const int XWM_QUERYDRAGICON = 55;
        public const int XWM_COMPAREITEM = 57;
        public const int XWM_GETOBJECT = 61;
        public const int XWM_COMPACTING = 65;
        public const int XWM_COMMNOTIFY = 68;
        public const int XWM_WINDOWPOSCHANGING = 70;
        public const int XWM_WINDOWPOSCHANGED = 71;
        public const int XWM_POWER = 72;
        public const int XWM_COPYDATA = 74;
        public const int XWM_CANCELJOURNAL = 75;
        public const int XWM_NOTIFY = 78;
        public const int XWM_INPUTLANGCHANGEREQUEST = 80;
        public const int XWM_INPUTLANGCHANGE = 81;
        public const int XWM_TCARD = 82;
        public const int XWM_HELP = 83;
        public const int XWM_USERCHANGED = 84;
        public const int XWM_NOTIFYFORMAT = 85;
        public const int XWM_CONTEXTMENU = 123;
        public const int XWM_STYLECHANGING = 124;
        public const int XWM_STYLECHANGED = 125;
        public const int XWM_DISPLAYCHANGE = 126;
        public const int XWM_GETICON = 127;
        public const int XWM_SETICON = 128;
        public const int XWM_NCCREATE = 129;
        public const int XWM_NCDESTROY = 130;
        public const int XWM_NCCALCSIZE = 131;
        public const int XWM_NCHITTEST = 132;
        public const int XWM_NCPAINT = 133;
        public const int XWM_NCACTIVATE = 134;
        public const int XWM_GETDLGCODE = 135;
        public const int XWM_SYNCPAINT = 136;
        public const int XWM_NCMOUSEMOVE = 160;
        public const int XWM_NCLBUTTONDOWN = 161;
        public const int XWM_NCLBUTTONUP = 162;
        public const int XWM_NCLBUTTONDBLCLK = 163;
        public const int XWM_NCRBUTTONDOWN = 164;
        public const int XWM_NCRBUTTONUP = 165;
        public const int XWM_NCRBUTTONDBLCLK = 166;
        public const int XWM_NCMBUTTONDOWN = 167;
        public const int XWM_NCMBUTTONUP = 168;
        public const int XWM_NCMBUTTONDBLCLK = 169;
        public const int XWM_NCXBUTTONDOWN = 171;
        public const int XWM_NCXBUTTONUP = 172;
        public const int XWM_NCXBUTTONDBLCLK = 173;
        public const int XWM_INPUT = 255;
        /// <summary>
        /// XWM_KEYFIRST..XWM_KEYLAST (256..265), XWM_MOUSEFIRST..XWM_MOUSELAST (512..525) and
        /// XWM_TABLET_FIRST..XWM_TABLET_LAST (704..735) are inclusive bounds, so a range test can
        /// replace a list of the single ids.
        /// </summary>
        public const int XWM_KEYFIRST = 256;
        public const int XWM_KEYDOWN = 256;
        public const int XWM_KEYUP = 257;
        public const int XWM_CHAR = 258;
        public const int XWM_DEADCHAR = 259;
        public const int XWM_SYSKEYDOWN = 260;
        public const int XWM_SYSKEYUP = 261;
        public const int XWM_SYSCHAR = 262;
        public const int XWM_SYSDEADCHAR = 263;
        public const int XWM_UNICHAR = 265;
        public const int XWM_KEYLAST = 265;
        public const int XWM_IME_STARTCOMPOSITION = 269;
        public const int XWM_IME_ENDCOMPOSITION = 270;
        public const int XWM_IME_COMPOSITION = 271;
        public const int XWM_IME_KEYLAST = 271;
        public const int XWM_INITDIALOG = 272;
        public const int XWM_COMMAND = 273;
        public const int XWM_SYSCOMMAND = 274;
        public const int XWM_TIMER = 275;
        public const int XWM_HSCROLL = 276;
        public const int XWM_VSCROLL = 277;
        public const int XWM_INITMENU = 278;
        public const int XWM_INITMENUPOPUP = 279;
        public const int XWM_MENUSELECT = 287;
        public const int XWM_MENUCHAR = 288;
        public const int XWM_ENTERIDLE = 289;
        public const int XWM_MENURBUTTONUP = 290;
        public const int XWM_MENUDRAG = 291;
        public const int XWM_MENUGETOBJECT = 292;
        public const int XWM_UNINITMENUPOPUP = 293;
        public const int XWM_MENUCOMMAND = 294;
        public const int XWM_CHANGEUISTATE = 295;
        public const int XWM_UPDATEUISTATE = 296;
        public const int XWM_QUERYUISTATE = 297;
        public const int XWM_CTLCOLORMSGBOX = 306;
        public const int XWM_CTLCOLOREDIT = 307;
        public const int XWM_CTLCOLORLISTBOX = 308;
        public const int XWM_CTLCOLORBTN = 309;
        public const int XWM_CTLCOLORDLG = 310;
        public const int XWM_CTLCOLORSCROLLBAR = 311;
        public const int XWM_CTLCOLORSTATIC = 312;
        public const int XWM_MOUSEFIRST = 512;
        public const int XWM_MOUSEMOVE = 512;
        public const int XWM_LBUTTONDOWN = 513;
        public const int XWM_LBUTTONUP = 514;
        public const int XWM_LBUTTONDBLCLK = 515;
        public const int XWM_RBUTTONDOWN = 516;
        public const int XWM_RBUTTONUP = 517;
        public const int XWM_RBUTTONDBLCLK = 518;
        public const int XWM_MBUTTONDOWN = 519;
        public const int XWM_MBUTTONUP = 520;
        public const int XWM_MBUTTONDBLCLK = 521;
        public const int XWM_MOUSEWHEEL = 522;
        public const int XWM_XBUTTONDOWN = 523;
        public const int XWM_XBUTTONUP = 524;
        public const int XWM_XBUTTONDBLCLK = 525;
        public const int XWM_MOUSELAST = 525;
        public const int XWM_PARENTNOTIFY = 528;
        public const int XWM_ENTERMENULOOP = 529;
        public const int XWM_EXITMENULOOP = 530;
        public const int XWM_NEXTMENU = 531;
        public const int XWM_SIZING = 532;
        public const int XWM_CAPTURECHANGED = 533;
        public const int XWM_MOVING = 534;
        public const int XWM_POWERBROADCAST = 536;
        public const int XWM_DEVICECHANGE = 537;
        public const int XWM_MDICREATE = 544;
        public const int XWM_MDIDESTROY = 545;
        public const int XWM_MDIACTIVATE = 546;
        public const int XWM_MDIRESTORE = 547;
        public const int XWM_MDINEXT = 548;
        public const int XWM_MDIMAXIMIZE = 549;
        public const int XWM_MDITILE = 550;
        public const int XWM_MDICASCADE = 551;
        public const int XWM_MDIICONARRANGE = 552;
        public const int XWM_MDIGETACTIVE = 553;
        public const int XWM_MDISETMENU = 560;
        public const int XWM_ENTERSIZEMOVE = 561;
        public const int XWM_EXITSIZEMOVE = 562;
        public const int XWM_DROPFILES = 563;
        public const int XWM_MDIREFRESHMENU = 564;
        public const int XWM_IME_SETCONTEXT = 641;
        public const int XWM_IME_NOTIFY = 642;
        public const int XWM_IME_CONTROL = 643;
        public const int XWM_IME_COMPOSITIONFULL = 644;
        public const int XWM_IME_SELECT = 645;
        public const int XWM_IME_CHAR = 646;
        public const int XWM_IME_REQUEST = 648;
        public const int XWM_IME_KEYDOWN = 656;
        public const int XWM_IME_KEYUP = 657;
        public const int XWM_MOUSEHOVER = 673;
        public const int XWM_MOUSELEAVE = 675;
        public const int XWM_NCMOUSEHOVER = 672;
        public const int XWM_NCMOUSELEAVE = 674;
        public const int XWM_WTSSESSION_CHANGE = 689;
        public const int XWM_TABLET_FIRST = 704;
        public const int XWM_TABLET_LAST = 735;
        public const int XWM_CUT = 768;
        public const int XWM_COPY = 769;
        public const int XWM_PASTE = 770;
        public const int XWM_CLEAR = 771;
        public const int XWM_UNDO = 772;
        public const int XWM_RENDERFORMAT = 773;
        public const int XWM_RENDERALLFORMATS = 774;
        public const int XWM_DESTROYCLIPBOARD = 775;
        public const int XWM_DRAWCLIPBOARD = 776;
        public const int XWM_PAINTCLIPBOARD = 777;
        public const int XWM_VSCROLLCLIPBOARD = 778;
        public const int XWM_SIZECLIPBOARD = 779;
        public const int XWM_ASKCBFORMATNAME = 780;
        public const int XWM_CHANGECBCHAIN = 781;
        public const int XWM_HSCROLLCLIPBOARD = 782;
        public const int XWM_QUERYNEWPALETTE = 783;
        public const int XWM_PALETTEISCHANGING = 784;
        public const int XWM_PALETTECHANGED = 785;
        public const int XWM_HOTKEY = 786;
        public const int XWM_PRINT = 791;
        public const int XWM_PRINTCLIENT = 792;
        public const int XWM_APPCOMMAND = 793;
        public const int XWM_THEMECHANGED = 794;
        public const int XWM_HANDHELDFIRST = 856;
        public const int XWM_HANDHELDLAST = 863;
        public const int XWM_AFXFIRST = 864;
        public const int XWM_AFXLAST = 895;
        public const int XWM_PENWINFIRST = 896;
        public const int XWM_PENWINLAST = 911;
        public const int XWM_APP = 32768;
        public const int XWM_USER = 1024;

        /// <summary>
        /// Keeps bits 0–15 of the pointer-sized value as an unsigned number from 0 to 65535, so
        /// 0x00030005 gives 5. The ushort cast means a negative 16-bit quantity such as -1 comes
        /// back as 65535, not -1.
        /// </summary>
        public static int GetLowValue(IntPtr value)
        {
            return (ushort)(uint)value.ToInt64();
        }

        /// <summary>
        /// Shifts right by 16 and keeps the next 16 bits, so 0x00030005 gives 3. Bits above 31 of a
        /// 64-bit value are dropped by the casts, and, as with GetLowValue, the result is never
        /// negative.
        /// </summary>
        public static int GetHighValue(IntPtr value)
        {
            return (ushort)(uint)(value.ToInt64() >> 16);
        }
    }

    /// <summary>
    /// Limits of the fixed-size numeric types by bit width. The REAL32 and REAL64 bounds are
    /// rounded values a little inside float.MaxValue (about 3.4028235E+38) and double.MaxValue
    /// (about 1.7976931E+308), so a value can exceed MAX_REAL32 and still fit in a float.
    /// </summary>
    public class XDataRange
    {
        public const byte MIN_UINT08 = 0;
        public const sbyte MIN_SINT08 = -128;
        public const ushort MIN_UINT16 = 0;
        public const short MIN_SINT16 = -32768;
        public const uint MIN_UINT32 = 0;
        public const int MIN_SINT32 = -2147483648;
        public const float MIN_REAL32 = -3.4E+38f;
        public const double MIN_REAL64 = -1.7E+308;
        /// <summary>
        /// The REAL16 bounds are stored as double. 65504 is the largest finite IEEE 754
        /// half-precision value.
        /// </summary>
        public const double MIN_REAL16 = -65504;
        public const byte MAX_UINT08 = 255;
        public const sbyte MAX_SINT08 = 127;
        public const ushort MAX_UINT16 = 65535;
        public const short MAX_SINT16 = 32767;
        public const uint MAX_UINT32 = 4294967295;
        public const int MAX_SINT32 = 2147483647;
        public const float MAX_REAL32 = 3.4E+38f;
        public const double MAX_REAL64 = 1.7E+308;
        public const double MAX_REAL16 = 65504;
        /// <summary>
        /// The SML_ values are small positive magnitudes, not the least representable values: float
        /// and double both reach smaller normal numbers (about 1.18E-38 and 2.2E-308).
        /// </summary>
        public const float SML_REAL32 = 1E-37f;
        public const double SML_REAL64 = 1E-307;
    }

    /// <summary>
    /// Physical and geodetic constants in SI units, plus angle factors. Rad2Deg is 180/PI and
    /// Deg2Rad is its reciprocal, so multiplying by one and then the other returns the input up to
    /// rounding.
    /// </summary>
    public class XConstants
    {
        /// <summary>
        /// Speed of light in metres per second.
        /// </summary>
        public const double LightSpeed = 299792458;
        public const double PI = 3.141592653589793;
        public const double HalfPI = 1.5707963267948966;
        public const double TwoPI = 6.283185307179586;
        public const double Rad2Deg = 57.29577951308232;
        public const double Deg2Rad = 0.017453292519943295;
        /// <summary>
        /// 24 × 3600.
        /// </summary>
        public const double SecPerDay = 86400;
        /// <summary>
        /// EarthR1 and EarthR2 are the equatorial and polar radii in metres. (R1 − R2) / R1 = 21385
        /// / 6378137 ≈ 0.003353, close to EarthFlattening; EarthR2 is a whole number of metres, so
        /// the two agree to about four digits. EarthEccen2 is EarthEccen squared (0.0818191908² ≈
        /// 0.0066943800).
        /// </summary>
        public const double EarthR1 = 6378137;
        public const double EarthR2 = 6356752;
        public const double EarthEccen = 0.081819190842622;
        public const double EarthEccen2 = 0.00669437999014;
        public const double EarthFlattening = 0.0033528106647;
    }

    /// <summary>
    /// Owns a native hit-flag block through m_pHitFlag and frees it on Dispose. Flag reads and
    /// writes the first int of that block, Index the second.
    /// </summary>
    public class XHitFlag : IDisposable
    {
        /// <summary>
        /// Zeroed by FreeNative. Flag and Index dereference it without a null check, so they must
        /// not be used after Dispose.
        /// </summary>
        unsafe internal Elnovex.XDL.tagXHitFlag* m_pHitFlag;

        /// <summary>
        /// Allocates the 8-byte native block {flag, index}, both zero.
        /// </summary>
        unsafe public XHitFlag()
        {
            this.m_pHitFlag = (Elnovex.XDL.tagXHitFlag*)Module1.@new(8uL);
        }

        /// <summary>
        /// This is the path taken by Dispose(true). It only forwards to FreeNative, so both dispose
        /// paths release the block the same way.
        /// </summary>
        private void Destroy()
        {
            FreeNative();
        }

        /// <summary>
        /// Frees the block through Module1.delete with the same size of 8 it was allocated with. It
        /// then zeroes the pointer, so a repeated call, such as a second Dispose, finds null and
        /// frees nothing.
        /// </summary>
        unsafe private void FreeNative()
        {
            Elnovex.XDL.tagXHitFlag* hp = this.m_pHitFlag;
            if (hp != (Elnovex.XDL.tagXHitFlag*)(void*)0)
            {
                Module1.delete(hp, 8uL);
            }
            this.m_pHitFlag = (Elnovex.XDL.tagXHitFlag*)0L;
        }

        /// <summary>
        /// Reads and writes the first int of the block as an eHitFlag by casting. Any int stored
        /// there by native code comes back as is, even if eHitFlag names no such member.
        /// </summary>
        unsafe public eHitFlag Flag
        {
            get
            {
                return (eHitFlag)(*(int*)this.m_pHitFlag);
            }
            set
            {
                (*(int*)this.m_pHitFlag) = (int)value;
            }
        }

        /// <summary>
        /// The int at offset 4 of the native block: which vertex or handle the hit found.
        /// </summary>
        unsafe public int Index
        {
            get
            {
                return ((int*)this.m_pHitFlag)[1];
            }
            set
            {
                ((int*)this.m_pHitFlag)[1] = value;
            }
        }

        /// <summary>
        /// Exposes the raw block for native calls. The setter replaces the pointer without freeing
        /// the block held before, and FreeNative later deletes whatever block is set with size 8.
        /// So a block set here must be 8 bytes, come from Module1.@new, and be freed by nothing
        /// else.
        /// </summary>
        unsafe public IntPtr NativePtr
        {
            get
            {
                IntPtr result = new System.IntPtr((void*)this.m_pHitFlag);
                // KeepAlive keeps this object reachable until the pointer has been read.
                System.GC.KeepAlive(this);
                return result;
            }
            set
            {
                this.m_pHitFlag = (Elnovex.XDL.tagXHitFlag*)((System.IntPtr)value).ToPointer();
                System.GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Both branches end in FreeNative, so the flag does not change what is freed. A derived
        /// class that overrides this should call the base method to release the block.
        /// </summary>
        [HandleProcessCorruptedStateExceptions()]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                Destroy();
            }
            else
            {
                FreeNative();
            }
        }

        /// <summary>
        /// Frees the block and removes the object from the finalization queue. A second call frees
        /// nothing, because the first call zeroes the pointer.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            System.GC.SuppressFinalize(this);
            System.GC.KeepAlive(this);
        }
    }

    /// <summary>
    /// Mutable angle kept in radians in the public field rad. Degrees, DMS parts and every operator
    /// result are computed from rad on demand.
    /// </summary>
    public class XAngle
    {
        public double rad;

        /// <summary>
        /// Copies the first double of the native angle struct as the radian value. Later changes to
        /// either side do not affect the other.
        /// </summary>
        unsafe internal XAngle(Elnovex.XDL.XAngle* ang)
        {
            this.rad = *(double*)ang;
        }

        public XAngle(double rad)
        {
            this.rad = rad;
        }

        public XAngle()
        {
            this.rad = 0.0;
        }

        /// <summary>
        /// Converts on every access: setting 180 stores PI, and reading it back gives 180 up to
        /// rounding.
        /// </summary>
        public double deg
        {
            get
            {
                return this.rad * XConstants.Rad2Deg;
            }
            set
            {
                this.rad = value * XConstants.Deg2Rad;
            }
        }

        /// <summary>
        /// Splits the magnitude of the angle into whole degrees, whole minutes and seconds,
        /// dropping the sign, so -30.5125° and 30.5125° both give 30, 30, 45. Trace: minutes =
        /// 0.5125 × 60 = 30.75, then seconds = 0.75 × 60 = 45. Seconds are not rounded and nothing
        /// carries, unlike in GetDmsString, so floating error can yield 44.99999… or a value just
        /// under 60.
        /// </summary>
        public void GetDms(ref int Deg, ref int Min, ref double sec)
        {
            double minutes;
            double absDegrees;
            double seconds;
            double degrees = this.rad * XConstants.Rad2Deg;
            absDegrees = System.Math.Abs(degrees);
            minutes = (absDegrees - System.Math.Floor(absDegrees)) * 60.0;
            seconds = (minutes - System.Math.Floor(minutes)) * 60.0;
            Deg = (int)absDegrees;
            Min = (int)minutes;
            sec = seconds;
        }

        /// <summary>
        /// Gives text such as 30°30'45.000" for 30.5125°. The sign is written before the degree
        /// part only, also when it is 0; minutes and seconds are magnitudes. Seconds are shown with
        /// three decimals; when they round up to 60 they carry into the minutes.
        /// </summary>
        public string GetDmsString()
        {
            double minutes;
            double totalSeconds;
            double degrees = this.rad * XConstants.Rad2Deg;
            // Rounds the whole magnitude to thousandths of a second before splitting, which is
            // what makes the carry happen. For example, 0.99999999° is 3599.999964 s, which rounds
            // to 3600.000 and prints as 1°0'0.000".
            totalSeconds = System.Math.Round(System.Math.Abs(degrees) * 3600.0, 3);
            // For 30.5125° the total is 109845 s. 109845 % 3600 = 1845, and 1845 / 60 = 30.75,
            // floored to 30 minutes. 109845 % 60 = 45 seconds, and floor(109845 / 3600) = 30
            // degrees.
            minutes = System.Math.Floor(totalSeconds % 3600.0 / 60.0);
            double seconds = totalSeconds % 60.0;
            double wholeDegrees = System.Math.Floor(totalSeconds / 3600.0);
            // The sign test uses the unrounded degrees. So a negative angle too small to show any
            // seconds still gets the minus: -0.0000001° prints as -0°0'0.000".
            string degreesText = (degrees < 0.0 ? "-" : "") + (int)wholeDegrees;
            string result = string.Format("{0}°{1}\'{2:f3}\"", degreesText, (int)minutes, seconds);
            System.GC.KeepAlive(this);
            return result;
        }

        /// <summary>
        /// Shifts by at most one turn each way, so only values in (2π, 4π] or [-4π, -2π) are
        /// brought inside ±2π; 5π becomes 3π. Values already within ±2π, including negatives such
        /// as -1, are left as they are and are not mapped to 0..2π.
        /// </summary>
        public void Normalize()
        {
            double num = this.rad;
            if (num > XConstants.TwoPI)
            {
                this.rad = num - XConstants.TwoPI;
            }
            num = this.rad;
            if (num < -XConstants.TwoPI)
            {
                this.rad = num + XConstants.TwoPI;
            }
        }

        public static XAngle FromRadian(double val)
        {
            return new XAngle(val);
        }

        /// <summary>
        /// Uses Deg2Rad directly, so FromDegree(90) gives rad ≈ HalfPI.
        /// </summary>
        public static XAngle FromDegree(double val)
        {
            XAngle result = new XAngle();
            result.rad = val * XConstants.Deg2Rad;
            return result;
        }

        /// <summary>
        /// Takes each part as its magnitude and sums them, so the result is never negative and a
        /// sign on any part is lost: FromDms(-30, 30, 45) gives 30 + 0.5 + 0.0125 = 30.5125°. The
        /// parts are not range-checked, so FromDms(0, 90, 0) gives 1.5°.
        /// </summary>
        public static XAngle FromDms(int Deg, int Min, double Sec)
        {
            XAngle result = new XAngle();
            result.rad = (System.Math.Abs(Min) / 60.0 + (double)System.Math.Abs(Deg) + System.Math.Abs(Sec) / 3600.0) * XConstants.Deg2Rad;
            return result;
        }

        /// <summary>
        /// Returns a new instance and leaves Ang unchanged.
        /// </summary>
        public static XAngle Abs(XAngle Ang)
        {
            return new XAngle(System.Math.Abs(Ang.rad));
        }

        /// <summary>
        /// These operators work on raw radians and return a new XAngle without normalizing. A
        /// double operand is taken as radians, not degrees.
        /// </summary>
        public static XAngle operator -(double a, XAngle b)
        {
            return new XAngle(a - b.rad);
        }

        public static XAngle operator -(XAngle a, double b)
        {
            return new XAngle(a.rad - b);
        }

        public static XAngle operator -(XAngle a, XAngle b)
        {
            return new XAngle(a.rad - b.rad);
        }

        /// <summary>
        /// Instance form of a - b: returns this minus a as a new angle, and neither operand
        /// changes.
        /// </summary>
        public XAngle op_Subtraction(XAngle a)
        {
            return new XAngle(this.rad - a.rad);
        }

        public static XAngle operator +(double a, XAngle b)
        {
            return new XAngle(b.rad + a);
        }

        public static XAngle operator +(XAngle a, double b)
        {
            return new XAngle(a.rad + b);
        }

        public static XAngle operator +(XAngle a, XAngle b)
        {
            return new XAngle(a.rad + b.rad);
        }

        public static XAngle operator *(double a, XAngle b)
        {
            return new XAngle(b.rad * a);
        }

        public static XAngle operator *(XAngle a, double b)
        {
            return new XAngle(a.rad * b);
        }

        /// <summary>
        /// Multiplies or divides the radian values as plain numbers, so angle * angle gives rad²
        /// and angle / angle gives a ratio, both still wrapped as XAngle. Dividing by a zero angle
        /// gives infinity or NaN under IEEE rules, not an exception.
        /// </summary>
        public static XAngle operator *(XAngle a, XAngle b)
        {
            return new XAngle(a.rad * b.rad);
        }

        public static XAngle operator /(double a, XAngle b)
        {
            return new XAngle(a / b.rad);
        }

        public static XAngle operator /(XAngle a, double b)
        {
            return new XAngle(a.rad / b);
        }

        public static XAngle operator /(XAngle a, XAngle b)
        {
            return new XAngle(a.rad / b.rad);
        }

        /// <summary>
        /// Compares raw radians with no normalizing, so 0 is less than 2π even though both describe
        /// the same direction. If either rad is NaN, both &lt; and &gt; return false.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool operator <(XAngle a, XAngle b)
        {
            int num;
            if (a.rad < b.rad)
            {
                num = 1;
            }
            else
            {
                num = 0;
            }
            return (byte)num != 0;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static bool operator >(XAngle a, XAngle b)
        {
            int num;
            if (a.rad > b.rad)
            {
                num = 1;
            }
            else
            {
                num = 0;
            }
            return (byte)num != 0;
        }

        /// <summary>
        /// Compares rad exactly with no tolerance: 0.1 + 0.2 and 0.3 are unequal, NaN never equals
        /// itself, and 0.0 equals -0.0. The null checks use reference equality, and since an
        /// instance call already has a non-null this, a null val gives false.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool IsEqual(XAngle val)
        {
            if (null == val)
            {
                return null == this;
            }

            if (null == this)
            {
                return false;
            }

            int num;
            if (this.rad == val.rad)
            {
                num = 1;
            }
            else
            {
                num = 0;
            }
            return (byte)num != 0;
        }

        /// <summary>
        /// Throws NullReferenceException for a null argument, because it reads a.rad directly.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool IsNaN(XAngle a)
        {
            return double.IsNaN(a.rad);
        }
    }

    /// <summary>
    /// Mutable 2-D vector with public x and y. Operators build new vertices component by component,
    /// while Normalize changes the instance.
    /// </summary>
    public class XVertex2d
    {
        public double x;
        public double y;

        /// <summary>
        /// Copies the two fields, so the new vertex is independent of val. A null val throws.
        /// </summary>
        public XVertex2d(XVertex2d val)
        {
            this.x = val.x;
            this.y = val.y;
        }

        public XVertex2d(double xVal, double yVal)
        {
            this.x = xVal;
            this.y = yVal;
        }

        public XVertex2d()
        {
            this.y = 0.0;
            this.x = 0.0;
        }

        /// <summary>
        /// These operators read fields directly, so a null operand throws NullReferenceException.
        /// Dividing by 0 yields infinities or NaN, not an exception.
        /// </summary>
        public static XVertex2d operator +(XVertex2d v1, XVertex2d v2)
        {
            return new XVertex2d(v1.x + v2.x, v1.y + v2.y);
        }

        public static XVertex2d operator -(XVertex2d v1)
        {
            return new XVertex2d(-v1.x, -v1.y);
        }

        public static XVertex2d operator -(XVertex2d v1, XVertex2d v2)
        {
            return new XVertex2d(v1.x - v2.x, v1.y - v2.y);
        }

        public static XVertex2d operator *(double times, XVertex2d v1)
        {
            return new XVertex2d(v1.x * times, v1.y * times);
        }

        public static XVertex2d operator *(XVertex2d v1, double times)
        {
            return new XVertex2d(v1.x * times, v1.y * times);
        }

        public static XVertex2d operator /(XVertex2d v1, double divisor)
        {
            return new XVertex2d(v1.x / divisor, v1.y / divisor);
        }

        /// <summary>
        /// Compares both components exactly, with no tolerance. A null val gives false for any
        /// instance call.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool IsEqual(XVertex2d val)
        {
            if (null == val)
            {
                return null == this;
            }

            if (null == this)
            {
                return false;
            }

            int num;
            if (this.x == val.x && this.y == val.y)
            {
                num = 1;
            }
            else
            {
                num = 0;
            }
            return (byte)num != 0;
        }

        /// <summary>
        /// Computes x·x' + y·y', so (1, 2) with (3, 4) gives 11. The static overload computes the
        /// same value for two given vertices.
        /// </summary>
        public double dotProduct(XVertex2d v1)
        {
            return v1.y * this.y + v1.x * this.x;
        }

        public static double dotProduct(XVertex2d v1, XVertex2d v2)
        {
            return v1.y * v2.y + v1.x * v2.x;
        }

        /// <summary>
        /// Divides by the length in place, so (3, 4) becomes (0.6, 0.8). A zero vector has length 0
        /// and turns into (NaN, NaN).
        /// </summary>
        public void Normalize()
        {
            double length = System.Math.Sqrt(this.norm2());
            System.GC.KeepAlive(this);
            this.x = this.x / length;
            this.y = this.y / length;
        }

        /// <summary>
        /// Same computation as Normalize, but leaves this vertex unchanged and returns the unit
        /// vector as a new instance.
        /// </summary>
        public XVertex2d GetNormalize()
        {
            double length = System.Math.Sqrt(this.norm2());
            System.GC.KeepAlive(this);
            return new XVertex2d(this.x / length, this.y / length);
        }

        /// <summary>
        /// Euclidean length, the square root of norm2; Length returns the same value.
        /// </summary>
        public double norm()
        {
            double result = System.Math.Sqrt(this.norm2());
            System.GC.KeepAlive(this);
            return result;
        }

        /// <summary>
        /// Squared length without the square root, cheaper when only comparing lengths; (3, 4)
        /// gives 25.
        /// </summary>
        public double norm2()
        {
            double num;
            double num2 = this.y;
            num = this.x;
            return num * num + num2 * num2;
        }

        /// <summary>
        /// Passes x, y and the given z to a new XVertex3d, and leaves this vertex unchanged.
        /// </summary>
        public XVertex3d ToXVertex3d(double z)
        {
            return new XVertex3d(this.x, this.y, z);
        }

        public double Length
        {
            get
            {
                double result = System.Math.Sqrt(this.norm2());
                System.GC.KeepAlive(this);
                return result;
            }
        }
    }
}
