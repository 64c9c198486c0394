/*
 * Declares constants and static P/Invoke entry points into the native oasis4i library, through
 * which managed code drives motorised axes, autofocus, video measurement, filter changers and
 * shutters. The class holds no state: each extern method has no EntryPoint, so it binds to the
 * exported function of exactly the same name and returns that function's int result unchanged.
 * Values read back travel through ref parameters, and text travels through VBByRefStr strings.
 * Callers choose axis IDs, ramp, cruise and flag values from the constants, and test status words
 * by masking them with the S_ bits.
 */
using System.Runtime.InteropServices;

namespace Pelmemex.VelnoRia.Wrappers
{
  /// <summary>
  /// Every member is a constant or a static extern, so no instance is ever needed; calls take the
  /// form Oasis4i.OI_ReadXY(ref x, ref y). Each extern returns int while the result constants are
  /// short, so comparing a result with OI_OK widens the constant to int first.
  /// </summary>
  public class Oasis4i
  {
    /// <summary>
    /// OI_OK is zero. Every other result code is a distinct power of two from 1 to 1024, so each
    /// one occupies a single bit. A result r can therefore be tested by equality or with (r &amp;
    /// OI_TIMEOUT) != 0. A value of 24 would have both the OI_TIMEOUT (8) and OI_INVALIDARG (16)
    /// bits set.
    /// </summary>
    public const short OI_OK = 0;
    public const short OI_FAILED = 1;
    public const short OI_ABORT = 2;
    public const short OI_NOHARDWARE = 4;
    public const short OI_TIMEOUT = 8;
    public const short OI_INVALIDARG = 16;
    public const short OI_HARDWAREBUSY = 32;
    public const short OI_ACCESSDENIED = 64;
    public const short OI_NOTSUPPORTED = 128;
    public const short OI_ILLEGALAXIS = 256;
    public const short OI_INVALIDCONFIG = 512;
    public const short OI_MAXMOVEFAIL = 1024;
    /// <summary>
    /// The axis numbers run from 1 to 5 and fit the int AxisID parameter of the per-axis functions
    /// such as OI_MoveAxis. Zero is not among them, so a default-initialised int does not name any
    /// of these axes.
    /// </summary>
    public const short OI_XAXIS = 1;
    public const short OI_YAXIS = 2;
    public const short OI_ZAXIS = 3;
    public const short OI_FAXIS = 4;
    public const short OI_TAXIS = 5;
    /// <summary>
    /// Motor type codes run from 0 to 3. OI_TYPE_NOT_FITTED is zero, so a zero-initialised variable
    /// already reads as not fitted.
    /// </summary>
    public const short OI_TYPE_NOT_FITTED = 0;
    public const short OI_TYPE_STEPPER = 1;
    public const short OI_TYPE_DC = 2;
    public const short OI_TYPE_SIMULATED = 3;
    /// <summary>
    /// There are two initialisation choices, 0 and 1. The OI_FILTER_INIT_ set further down reuses 0
    /// to 2 with different names, so a bare 1 means something different in each set and the two
    /// must not be swapped.
    /// </summary>
    public const short OI_INITBY_SWITCH = 0;
    public const short OI_INITBY_MANUAL = 1;
    /// <summary>
    /// Mode numbers are grouped by tens: 0 and 1, then 10 to 12, 20 to 21 and 50 to 51. Because of
    /// the gaps, a value cannot be validated with one range check; it has to be compared against
    /// each constant.
    /// </summary>
    public const short OI_SIM = 0;
    public const short OI_OASIS = 1;
    public const short OI_LEICA_DM = 10;
    public const short OI_LEICA_DM2 = 11;
    public const short OI_LEICA_MZ = 12;
    public const short OI_OLYMPUS_BX = 20;
    public const short OI_OLYMPUS_IX = 21;
    public const short OI_NAVITAR = 50;
    public const short OI_OPTEM = 51;
    /// <summary>
    /// These are axis status bits within a 16-bit word. On the negative side the physical bit is 1
    /// and the user bit is 2, but on the positive side the physical bit is 8 and the user bit is 4,
    /// so the order is reversed. A mask for either user limit is 2 | 4 = 6, and a mask for either
    /// physical limit is 1 | 8 = 9.
    /// </summary>
    public const short S_LIMIT_PHY_NEG = 1;
    public const short S_LIMIT_USR_NEG = 2;
    public const short S_LIMIT_PHY_POS = 8;
    public const short S_LIMIT_USR_POS = 4;
    /// <summary>
    /// The bits 16 and 32 are separate from the limit bits 2 and 4. A status word can therefore
    /// carry a "user limit set" bit without the matching user-limit bit, and the reverse.
    /// </summary>
    public const short S_LIMIT_USR_NEG_SET = 16;
    public const short S_LIMIT_USR_POS_SET = 32;
    public const short S_INITIALIZED = 64;
    public const short S_DIRECTION = 128;
    public const short S_MOVING = 256;
    /// <summary>
    /// As a short, -32768 has only bit 15 set (0x8000), the sign bit. Any status word with this bit
    /// set reads as a negative number, so test it with (status &amp; S_MOTOR_DETECTED) != 0, never
    /// with status &gt; 0. For example, 0x8000 | S_INITIALIZED prints as -32704.
    /// </summary>
    public const short S_MOTOR_DETECTED = -32768;
    /// <summary>
    /// This value of 4 is also used by S_PCB_ADC_YIN_OK and S_LIMIT_USR_POS. A mask only has
    /// meaning against the particular status word it was defined for, so the word's source must be
    /// tracked alongside the mask.
    /// </summary>
    public const short S_PCBEX_XA1_FITTED = 4;
    /// <summary>
    /// These are two single-bit values, 1 and 2. Masking a word with 3 keeps both phase bits at
    /// once.
    /// </summary>
    public const short IDS_XA1_PHASEA = 1;
    public const short IDS_XA1_PHASEB = 2;
    /// <summary>
    /// Board status bits from 1 to 16384 fit in a short. OI_ReadPCBStatus fills an int, and that
    /// int holds them together with the larger int-typed bits that follow.
    /// </summary>
    public const short S_PCB_MOTOR_VOLTS_OK = 1;
    public const short S_PCB_TEMP_OK = 2;
    public const short S_PCB_ADC_YIN_OK = 4;
    public const short S_PCB_ADC_XIN_OK = 8;
    public const short S_PCB_AF_FITTED = 16;
    /// <summary>
    /// The bits 32 and 64 sit next to each other and can be tested together with the mask 96.
    /// Either bit, both or neither may be set.
    /// </summary>
    public const short S_PCB_AF_TYPE0 = 32;
    public const short S_PCB_AF_TYPE1 = 64;
    public const short S_PCB_VIDEO_ENCODER_OK = 128;
    public const short S_PCB_CAMERA_DETECTED = 256;
    public const short S_PCB_CAMERA_CHANNEL = 512;
    public const short S_PCB_CAMERA_FREQ = 1024;
    public const short S_PCB_CAMERA_TYPE = 2048;
    public const short S_PCB_SERIAL_DEV_DETECTED = 4096;
    public const short S_PCB_MOUSE_DETECTED = 8192;
    public const short S_PCB_TRACKBALL_FITTED = 16384;
    /// <summary>
    /// These values are declared int because 65536, 262144 and 524288 exceed the short maximum of
    /// 32767. They are therefore only meaningful against the int word filled by the board status
    /// reads, never against a short axis status.
    /// </summary>
    public const int S_PCB_JOYSTICK_FITTED = 65536;
    public const int S_PCB_FLASH_OI_OK = 262144;
    public const int S_PCB_FLASH_USER_OK = 524288;
    /// <summary>
    /// Cruise values run from 0 to 511, which is 2^9 − 1, and ramp values run from 0 to 3. Nothing
    /// in this class clamps arguments to these limits, so callers must keep values such as nCruise
    /// and nRamp inside them.
    /// </summary>
    public const short OI_CRUISE_MIN = 0;
    public const short OI_CRUISE_MAX = 511;
    public const short OI_RAMP_MIN = 0;
    public const short OI_RAMP_MAX = 3;
    /// <summary>
    /// The continuous drive speed range is symmetric about zero, from -4096 to 4096, and includes
    /// zero. Like the other limits here, it is declared but not enforced by any code in this class.
    /// </summary>
    public const short OI_DRIVE_SPEED_MIN = -4096;
    public const short OI_DRIVE_SPEED_MAX = 4096;
    /// <summary>
    /// OI_RAMP_MEDIUM and OI_RAMP_NORMAL are both 1, so they can be used interchangeably. Together
    /// the ramp constants cover the whole OI_RAMP_MIN to OI_RAMP_MAX range from 0 to 3.
    /// </summary>
    public const short OI_RAMP_SLOW = 0;
    public const short OI_RAMP_MEDIUM = 1;
    public const short OI_RAMP_NORMAL = 1;
    public const short OI_RAMP_FAST = 2;
    public const short OI_RAMP_USER = 3;
    /// <summary>
    /// Filter initialisation choices run from 0 to 2. These are candidate values for the int
    /// nMethod of OI_InitFilterChanger, not for the axis init method.
    /// </summary>
    public const short OI_FILTER_INIT_HOME = 0;
    public const short OI_FILTER_INIT_LIMITS = 1;
    public const short OI_FILTER_INIT_USER = 2;
    /// <summary>
    /// Each shutter constant is a single bit, so several can be combined. For example, SHUTTER1 |
    /// SHUTTER3 gives 5, and all four together give 15, which suits the int mask arguments of the
    /// multi-shutter calls.
    /// </summary>
    public const short SHUTTER1 = 1;
    public const short SHUTTER2 = 2;
    public const short SHUTTER3 = 4;
    public const short SHUTTER4 = 8;

    /// <summary>
    /// CharSet.Ansi marshals any strings as single-byte text. ExactSpelling stops the runtime from
    /// trying A or W suffixed entry names. SetLastError makes the runtime capture the thread's last
    /// system error right after the call, readable through Marshal.GetLastWin32Error.
    /// </summary>
    [DllImport("oasis4i.dll", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_Open();

    /// <summary>
    /// Close takes no arguments, and its int result is the only sign of whether it succeeded.
    /// </summary>
    [DllImport("oasis4i.dll", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_Close();

    /// <summary>
    /// This declaration names "oasis4i" without an extension. On Windows the runtime appends .dll,
    /// so both spellings used in this class resolve to the same module file. The open flag comes
    /// back as an int written through the ref.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_GetDriverOpen(ref int bOpen);

    /// <summary>
    /// OI_ResetHardware takes no arguments, and its int result is the only sign of whether the
    /// reset succeeded.
    /// </summary>
    [DllImport("oasis4i.dll", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_ResetHardware();

    /// <summary>
    /// The mode is passed as an int, though the mode constants above are short. Each constant
    /// widens implicitly, so OI_SetHardwareMode(OI_SIM) compiles as is.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_SetHardwareMode(int nMode);

    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_GetHardwareMode(ref int pnMode);

    /// <summary>
    /// The autofocus mode uses the same set-by-value, get-through-ref int pattern as the hardware
    /// mode functions above.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_SetAutoFocusHWMode(int nMode);

    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_GetAutoFocusHWMode(ref int pnMode);

    /// <summary>
    /// The fitted flag is an int here, both when read and when written. Other flag reads in this
    /// class use short, so the variable passed must match each declaration exactly.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_GetAFFitted(ref int pbFitted);

    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_SetAFFitted(int bFitted);

    /// <summary>
    /// The board status word is read as an int, wide enough for the S_PCB_ bits up to 524288. The
    /// Ex variant fills a separate int, against which S_PCBEX_XA1_FITTED is the declared mask.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_ReadPCBStatus(ref int lpdwHWState);

    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_ReadPCBStatusEx(ref int lpdwHWState);

    /// <summary>
    /// The temperature comes back as a double through the ref.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_ReadPCBTemperature(ref double dTempC);

    /// <summary>
    /// The runtime passes the native function a pointer to the referenced short. If several values
    /// are expected, the caller can pass ref to the first element of a short array, whose address
    /// is then handed over.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_ReadADCValues(ref short pwValArray);

    /// <summary>
    /// The number of boards found comes back as an int written through the ref.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_CountCards(ref int pnFound);

    /// <summary>
    /// VBByRefStr copies the managed string into a native ANSI buffer sized from that string and
    /// copies the result back afterwards. The string passed in must therefore already be long
    /// enough, for example new string(' ', 64) with nStringLen set to 64.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_GetDriverVersion([MarshalAs(UnmanagedType.VBByRefStr)] ref string pVersion, int nStringLen);

    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_ReadPCBID([MarshalAs(UnmanagedType.VBByRefStr)] ref string pIDBuffer, int nStringLen);

    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_ReadPCBVersion([MarshalAs(UnmanagedType.VBByRefStr)] ref string pVersion, int nStringLen);

    /// <summary>
    /// The total axis count comes back as an int through the ref.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_GetTotalAxisCount(ref int pnAxisCount);

    /// <summary>
    /// Enabled is read into a short, unlike the int flags elsewhere, so declare a short variable
    /// for it.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_GetAxisEnabled(int AxisID, ref short pbEnabled);

    /// <summary>
    /// This move takes a double value. OI_MoveAxisAbs below takes an int position instead, so the
    /// same axis can be addressed in either unit.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_MoveAxis(int AxisID, double dValue, int nWait);

    /// <summary>
    /// The position comes back as a double through the ref.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_ReadAxis(int AxisID, ref double pdVdalue);

    /// <summary>
    /// Both ends of the range return through separate ref doubles in min-then-max order.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_GetAxisRange(int AxisID, ref double pdMin, ref double pdMax);

    /// <summary>
    /// The step size is set as a double and read back through a ref double.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_SetAxisStepSize(int AxisID, double dStepSize);

    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_GetAxisStepSize(int AxisID, ref double pdStepSize);

    /// <summary>
    /// The backlash flag is a short on both set and get.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_SetAxisBacklash(int AxisID, short bEnabled);

    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_GetAxisBacklash(int AxisID, ref short pbEnabled);

    /// <summary>
    /// The cruise value is an int read through the ref. Values passed to OI_SetAxisCruise should
    /// stay within 0 to 511.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_GetAxisCruise(int AxisID, ref int pnCruise);

    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_SetAxisCruise(int AxisID, int nCruise);

    /// <summary>
    /// The drive sense is set by value and read back through a ref int.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_GetAxisSense(int AxisID, ref int pnSense);

    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_SetAxisSense(int AxisID, int nSense);

    /// <summary>
    /// The ramp value is an int. Values passed to the setter should stay within 0 to 3, using the
    /// OI_RAMP_ names.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_GetAxisRamp(int AxisID, ref int pnRamp);

    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_SetAxisRamp(int AxisID, int nRamp);

    /// <summary>
    /// nSpeed is an int. The OI_DRIVE_SPEED_ constants give -4096 to 4096 as the declared bounds.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_DriveAxisContinuous(int AxisID, int nSpeed);

    /// <summary>
    /// This step mirrors OI_MoveAxis: an axis, a double distance and an int wait argument.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_StepAxis(int AxisID, double dValue, int nWait);

    /// <summary>
    /// The init method is set by value and read back through a ref int.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_SetAxisInitMethod(int AxisID, int nMethod);

    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_GetAxisInitMethod(int AxisID, ref int pnMethod);

    /// <summary>
    /// The two limit flags return as shorts through separate refs, negative first and then
    /// positive.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_ReadAxisAtLimit(int AxisID, ref short pbAtNegLimit, ref short pbAtPosLimit);

    /// <summary>
    /// The moving flag returns as a short through the ref.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_ReadAxisMoving(int AxisID, ref short pbIsMoving);

    /// <summary>
    /// The status word is a short, the same width as the S_ axis constants. Bit 15
    /// (S_MOTOR_DETECTED) makes it negative when set.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_ReadAxisStatus(int AxisID, ref short lpwStatus);

    /// <summary>
    /// Resetting an axis to defaults takes only the axis ID.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_SetAxisToDefaults(int AxisID);

    /// <summary>
    /// wIndex is a short. The interval and step size return as two shorts for that index.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_ReadAxisRampValue(int AxisID, short wIndex, ref short lpwInterval, ref short lpwStepSize);

    /// <summary>
    /// Halting an axis takes only the axis ID.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_HaltAxis(int AxisID);

    /// <summary>
    /// The maximum move returns as an int through the ref.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_GetAxisMaxMove(int AxisID, ref int lpdwValue);

    /// <summary>
    /// Steps per revolution return as an int through the ref.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_GetAxisStepsPerRev(int AxisID, ref int lpdwStepsPerRev);

    /// <summary>
    /// These absolute calls use int positions and steps, unlike the double-valued move, step and
    /// read calls above.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_MoveAxisAbs(int AxisID, int lPos, int nWait);

    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_StepAxisAbs(int AxisID, int lSteps, int nWait);

    /// <summary>
    /// The absolute position returns as an int through the ref.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_ReadAxisAbs(int AxisID, ref int plPos);

    /// <summary>
    /// The absolute range returns as two ints, minimum first and then maximum.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_GetAxisRangeAbs(int AxisID, ref int plMin, ref int plMax);

    /// <summary>
    /// This wait takes only the axis ID.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_WaitForAxisStopped(int AxisID);

    /// <summary>
    /// The XYZ group takes or returns three coordinates in x, y, z order in one call, rather than
    /// three per-axis calls.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_SetPositionXYZ(double xpos, double ypos, double zpos);

    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_MoveToXYZ(double xpos, double ypos, double zpos, int nWait);

    /// <summary>
    /// The _Auto variants have the same signatures as OI_MoveToXYZ and OI_MoveToXY, so switching
    /// between the two forms needs no other change to the call.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_MoveToXYZ_Auto(double xpos, double ypos, double zpos, int nWait);

    /// <summary>
    /// The three coordinates return as doubles through separate refs.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_ReadXYZ(ref double xpos, ref double ypos, ref double zpos);

    /// <summary>
    /// Each axis gets its own int argument, in x, y, z order.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_WaitForStoppedXYZ(int xstop, int ystop, int zstop);

    /// <summary>
    /// The three drive speeds are ints, in x, y, z order.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_DriveContinuousXYZ(int nXSpeed, int nYSpeed, int nZSpeed);

    /// <summary>
    /// OI_InitializeXY takes no arguments.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_InitializeXY();

    /// <summary>
    /// The XY functions work on the two axes together, always in x-then-y order.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_SetPositionXY(double xpos, double ypos);

    /// <summary>
    /// OI_SetOriginXY takes no arguments.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_SetOriginXY();

    /// <summary>
    /// The two coordinates return as doubles through separate refs, x first.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_ReadXY(ref double xpos, ref double ypos);

    /// <summary>
    /// The move takes two doubles and an int wait argument.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_MoveToXY(double xpos, double ypos, int nWait);

    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_MoveToXY_Auto(double xpos, double ypos, int nWait);

    /// <summary>
    /// OI_StepX and OI_StepY are single-axis forms of OI_StepXY.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_StepXY(double dXDistance, double dYDistance, int nWait);

    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_StepX(double dXDistance, int nWait);

    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_StepY(double dYDistance, int nWait);

    /// <summary>
    /// Two short status words return, x first. They are the same width as the S_ axis status bits.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_ReadStatusXY(ref short lpwXStatus, ref short lpwYStatus);

    /// <summary>
    /// The pitch for each axis is read through a ref double and set by value.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_GetPitchXY(ref double pdXPitch, ref double pdYPitch);

    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_SetPitchXY(double dXPitch, double dYPitch);

    /// <summary>
    /// The ramp values are ints for x and y.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_SetRampXY(int nXRamp, int nYRamp);

    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_GetRampXY(ref int pnXRamp, ref int pnYRamp);

    /// <summary>
    /// The cruise values are ints for x and y.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_SetCruiseXY(int nXCruise, int nYCruise);

    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_GetCruiseXY(ref int pnXCruise, ref int pnYCruise);

    /// <summary>
    /// The drive sense values are ints for x and y.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_SetDriveSenseXY(int nXDir, int nYDir);

    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_GetDriveSenseXY(ref int pnXDir, ref int pnYDir);

    /// <summary>
    /// The continuous drive speeds are ints for x and y.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_DriveContinuousXY(int nXSpeed, int nYSpeed);

    /// <summary>
    /// OI_HaltXY takes no arguments.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_HaltXY();

    /// <summary>
    /// The arguments run min then max for x, then min then max for y. Transposing min and max has
    /// no guard in this class.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_SetUserLimitsXY(double dXMin, double dXMax, double dYMin, double dYMax);

    /// <summary>
    /// The limits return through four ref doubles in the same order they are set.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_GetUserLimitsXY(ref double pdXMin, ref double pdXMax, ref double pdYMin, ref double pdYMax);

    /// <summary>
    /// The four int alarms return in the order x negative, x positive, y negative, y positive. Here
    /// the x positive and y positive slots are named xpos and ypos, unlike the physical positions
    /// read elsewhere.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_ReadLimitAlarmsXY(ref int XNeg, ref int xpos, ref int YNeg, ref int ypos);

    /// <summary>
    /// OI_ClearUserLimitsXY takes no arguments.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_ClearUserLimitsXY();

    /// <summary>
    /// This uses the "oasis4i.dll" spelling, which resolves to the same module as the bare name. It
    /// takes two doubles for the range above and below.
    /// </summary>
    [DllImport("oasis4i.dll", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_InitializeZ(double ZRangeAbove, double ZRangeBelow);

    /// <summary>
    /// The Z position is set as a double.
    /// </summary>
    [DllImport("oasis4i.dll", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_SetPositionZ(double zpos);

    /// <summary>
    /// The Z position returns as a double through the ref.
    /// </summary>
    [DllImport("oasis4i.dll", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_ReadZ(ref double zpos);

    /// <summary>
    /// The Z move takes a double position and an int wait argument.
    /// </summary>
    [DllImport("oasis4i.dll", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_MoveToZ(double zpos, int nWait);

    /// <summary>
    /// The Z step takes a double distance and an int wait argument.
    /// </summary>
    [DllImport("oasis4i.dll", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_StepZ(double ZDistance, int nWait);

    /// <summary>
    /// The Z status is a short word, like the per-axis status.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_ReadStatusZ(ref short lpwStatus);

    /// <summary>
    /// Ramp, cruise and drive sense for Z are each a single int, set by value and read through a
    /// ref.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_SetRampZ(int nZRamp);

    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_GetRampZ(ref int pnZRamp);

    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_SetCruiseZ(int nZCruise);

    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_GetCruiseZ(ref int pnZCruise);

    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_SetDriveSenseZ(int nZDir);

    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_GetDriveSenseZ(ref int pnZDir);

    /// <summary>
    /// The Z drive speed is a single int.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_DriveContinuousZ(int nSpeed);

    /// <summary>
    /// OI_HaltZ takes no arguments.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_HaltZ();

    /// <summary>
    /// The Z range returns as two doubles, minimum first.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_ReadRangeZ(ref double pZMin, ref double pZMax);

    /// <summary>
    /// The user limits are set as two doubles, minimum first, and read back in the same order.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_SetUserLimitsZ(double dZMin, double dZMax);

    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_GetUserLimitsZ(ref double pdZMin, ref double pdZMax);

    /// <summary>
    /// OI_SetFocusJoystick takes two int values.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_SetFocusJoystick(int nLeft, int nRight);

    /// <summary>
    /// OI_SetOriginZ takes no arguments.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_SetOriginZ();

    /// <summary>
    /// OI_ClearUserLimitsZ takes no arguments.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_ClearUserLimitsZ();

    /// <summary>
    /// F can be initialised either with no arguments or, through OI_InitializeFRange, with explicit
    /// negative and positive limits.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_InitializeF();

    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_InitializeFRange(double FNegLimit, double FPosLimit);

    /// <summary>
    /// The F position is set as a double and read back through a ref double.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_SetPositionF(double dFPos);

    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_ReadF(ref double pF);

    /// <summary>
    /// The F move takes a double and an int wait argument.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_MoveToF(double f, int nWait);

    /// <summary>
    /// The F step takes a double distance and an int wait argument.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_StepF(double FDistance, int nWait);

    /// <summary>
    /// The F status is a short word.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_ReadStatusF(ref short lpwStatus);

    /// <summary>
    /// Ramp, cruise and drive sense for F are single ints, set by value and read through a ref.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_SetRampF(int nFRamp);

    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_GetRampF(ref int pnFRamp);

    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_SetCruiseF(int nFCruise);

    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_GetCruiseF(ref int pnFCruise);

    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_SetDriveSenseF(int nFDir);

    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_GetDriveSenseF(ref int pnFDir);

    /// <summary>
    /// OI_HaltF takes no arguments.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_HaltF();

    /// <summary>
    /// The F range returns as two doubles, minimum first.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_ReadRangeF(ref double pFMin, ref double pFMax);

    /// <summary>
    /// The F step size is read through a ref double and set as a double.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_GetStepSizeF(ref double dStepSize);

    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_SetStepSizeF(double dStepSize);

    /// <summary>
    /// OI_WaitForStoppedF takes no arguments.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_WaitForStoppedF();

    /// <summary>
    /// The F user limits are set as two doubles, minimum first, and read back in the same order.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_SetUserLimitsF(double pFMin, double pFMax);

    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_GetUserLimitsF(ref double pFMin, ref double pFMax);

    /// <summary>
    /// OI_SetOriginF takes no arguments.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_SetOriginF();

    /// <summary>
    /// OI_ClearUserLimitsF takes no arguments.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_ClearUserLimitsF();

    /// <summary>
    /// The F pitch is set as a double.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_SetPitchF(double dPitchMM);

    /// <summary>
    /// T follows the same shape as F, with both a plain and a ranged initialiser.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_InitializeT();

    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_InitializeTRange(double dNegLimit, double dPosLimit);

    /// <summary>
    /// The T position is set as a double and read back through a ref double.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_SetPositionT(double dPos);

    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_ReadT(ref double pdPos);

    /// <summary>
    /// The T move takes a double position and an int wait argument.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_MoveToT(double dPos, int nWait);

    /// <summary>
    /// The T step takes a double distance and an int wait argument.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_StepT(double dDistance, int nWait);

    /// <summary>
    /// The T status is a short word.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_ReadStatusT(ref short lpwStatus);

    /// <summary>
    /// Ramp, cruise and drive sense for T are single ints, set by value and read through a ref.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_SetRampT(int nRamp);

    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_GetRampT(ref int pnRamp);

    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_SetCruiseT(int nCruise);

    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_GetCruiseT(ref int pnCruise);

    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_SetDriveSenseT(int nDir);

    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_GetDriveSenseT(ref int pnDir);

    /// <summary>
    /// OI_HaltT takes no arguments.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_HaltT();

    /// <summary>
    /// The T range returns as two doubles, minimum first.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_ReadRangeT(ref double pdMin, ref double pdMax);

    /// <summary>
    /// The T step size is read through a ref double and set as a double.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_GetStepSizeT(ref double dStepSize);

    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_SetStepSizeT(double dStepSize);

    /// <summary>
    /// OI_WaitForStoppedT takes no arguments.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_WaitForStoppedT();

    /// <summary>
    /// The T user limits are set as two doubles, minimum first, and read back in the same order.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_SetUserLimitsT(double dMin, double dMax);

    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_GetUserLimitsT(ref double pdMin, ref double pdMax);

    /// <summary>
    /// OI_SetOriginT takes no arguments.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_SetOriginT();

    /// <summary>
    /// The limit alarms return as two ints, negative first.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_ReadLimitAlarmsT(ref int pnNeg, ref int pnPos);

    /// <summary>
    /// The T pitch is set as a double and read back through a ref double.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_SetPitchT(double dPitchMM);

    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_GetPitchT(ref double pdPitchMM);

    /// <summary>
    /// Mixed widths: the step count returns as an int and the decel value as a short.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_ReadMaxMoveT(ref int lpdwSteps, ref short lpwDecel);

    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_GetSpeedT(ref double pdSpeed);

    /// <summary>
    /// The speed is passed as a double with int flags. OI_LookupSpeedT turns a cruise int into a
    /// double speed, so a cruise value from 0 to 511 can be converted before it is chosen.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_SelectSpeedT(double dFmmPerSec, int nFlags);

    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_LookupSpeedT(int nCruise, ref double pdSpeed);

    /// <summary>
    /// OI_ClearUserLimitsT takes no arguments.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_ClearUserLimitsT();

    /// <summary>
    /// The autofocus parameters are set as a double range and two ints. OI_GetAutoFocus reads them
    /// back through refs in the same order.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_SetAutoFocus(double dRange, int Speed, int Tolerance);

    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_GetAutoFocus(ref double pdRange, ref int Speed, ref int pnTolerance);

    /// <summary>
    /// OI_AutoFocus takes no arguments. OI_AutoFocusEx passes the range, speed and tolerance
    /// directly, and OI_AutoFocus_Step adds a double step size.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_AutoFocus();

    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_AutoFocusEx(double dRange, int Speed, int Tolerance);

    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_AutoFocus_Step(double dRange, int Speed, int Tolerance, double dStepSize);

    /// <summary>
    /// The threshold is a short on both set and get.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_SetAutoFocusThreshold(short wThresh);

    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_GetAutoFocusThreshold(ref short lpwThresh);

    /// <summary>
    /// The Ex form returns the score together with the Z position, through two ref doubles.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_ReadFocusScore(ref double Score);

    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_ReadFocusScoreEx(ref double Score, ref double zpos);

    /// <summary>
    /// The caller can pass ref to the first element of two double arrays, which hands over their
    /// addresses. nSize must not exceed either array's length, and pnSamples returns a count as an
    /// int.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_ReadFocusProfile(ref double pdArray, ref double pdZPos, int nSize, ref int pnSamples);

    /// <summary>
    /// This polls with three short outputs. OI_WaitForAutoFocus takes no arguments.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_RequestAutoFocusStatus(ref short Finished, ref short Success, ref short NumSamples);

    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_RequestFocusStatus(ref short Status);

    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_WaitForAutoFocus();

    /// <summary>
    /// The four video ints go even phase, even threshold, odd phase, odd threshold. The getter uses
    /// the same order.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_SetVideoSettings(int nEvenPhase, int nEvenThreshold, int nOddPhase, int nOddThreshold);

    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_GetVideoSettings(ref int nEvenPhase, ref int nEvenThreshold, ref int nOddPhase, ref int nOddThreshold);

    /// <summary>
    /// Mixed widths: the status, max chord and gradient are shorts, while the area is an int.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_ReadVideoData(ref short nStatus, ref int pdwArea, ref short pwMaxChord, ref short pwMaxGradient);

    /// <summary>
    /// These results take an int mode. The Ex variant adds the gradient as a short.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_ReadVideoResults(int nMode, ref int pdwArea, ref short pwMaxChord);

    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_ReadVideoResultsEx(int nMode, ref int pdwArea, ref short pwMaxChord, ref short pwMaxGradient);

    /// <summary>
    /// Results and positions are single ref doubles. To receive several values, the caller can pass
    /// ref to the first element of arrays.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_ReadVideoResultsXYZF(int nMode, ref double pdResults, ref double pdPositions);

    /// <summary>
    /// The Z form returns results and the Z position through ref doubles.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_ReadVideoResultsZ(int nMode, ref double pdResults, ref double pdZPos);

    /// <summary>
    /// The XY form returns results plus separate x and y positions through ref doubles.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_ReadVideoResultsXY(int nMode, ref double pdResults, ref double pdXPos, ref double pdYPos);

    /// <summary>
    /// Detection returns as an int flag through the ref.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_IsVideoDetected(ref int bFound);

    /// <summary>
    /// The window arguments go x start, x stop, y start, y stop, and are read back in the same
    /// order.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_SetVideoWindow(int nXStart, int nXStop, int nYStart, int nYStop);

    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_GetVideoWindow(ref int nXStart, ref int nXStop, ref int nYStart, ref int nYStop);

    /// <summary>
    /// OI_HaltAllAxes and OI_EmergencyStopAll both take no arguments.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_HaltAllAxes();

    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_EmergencyStopAll();

    /// <summary>
    /// Each timeout is an int named for milliseconds and is read back through a ref int.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_SetVideoTimeout(int dwMSecs);

    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_GetVideoTimeout(ref int lpdwMSecs);

    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_SetAutoFocusTimeout(int dwMSecs);

    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_GetAutoFocusTimeout(ref int lpdwMSecs);

    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_SetMoveTimeout(int dwMSecs);

    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_GetMoveTimeout(ref int lpdwMSecs);

    /// <summary>
    /// The file path travels as a VBByRefStr, so the native side may write back into the string
    /// passed.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_SaveSettings([MarshalAs(UnmanagedType.VBByRefStr)] ref string sFile);

    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_LoadSettings([MarshalAs(UnmanagedType.VBByRefStr)] ref string sFile);

    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_SavePositions([MarshalAs(UnmanagedType.VBByRefStr)] ref string sFile);

    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_LoadPositions([MarshalAs(UnmanagedType.VBByRefStr)] ref string sFile);

    /// <summary>
    /// The filter count is set by value and read back through a ref int.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_SetFilterCount(int nFilters);

    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_GetFilterCount(ref int pnFilters);

    /// <summary>
    /// Deleting a filter takes an int position.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_DeleteFilter(int nPosition);

    /// <summary>
    /// The filter move takes an int position and an int wait argument.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_MoveToFilter(int nPosition, int nWait);

    /// <summary>
    /// The filter position returns as an int through the ref.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_GetFilterPosition(ref int pnPosition);

    /// <summary>
    /// The changer initialisation takes an int method and a double for units per revolution.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_InitFilterChanger(int nMethod, double dUnitsPerRev);

    /// <summary>
    /// The home offset is set as a double and read back through a ref double.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_SetFilterHomeOffset(double dOffset);

    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_GetFilterHomeOffset(ref double pdOffset);

    /// <summary>
    /// OI_WaitForStoppedFilter takes no arguments.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_WaitForStoppedFilter();

    /// <summary>
    /// The setters pass no buffer length, while the getters pass nBufferLen. For the getters,
    /// pre-size the string to at least that length.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_SetFilterName(int nPosition, [MarshalAs(UnmanagedType.VBByRefStr)] ref string szBuffer);

    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_GetFilterName(int nPosition, [MarshalAs(UnmanagedType.VBByRefStr)] ref string szBuffer, int nBufferLen);

    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_SetFilterDescription(int nPosition, [MarshalAs(UnmanagedType.VBByRefStr)] ref string szBuffer);

    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_GetFilterDescription(int nPosition, [MarshalAs(UnmanagedType.VBByRefStr)] ref string szBuffer, int nBufferLen);

    /// <summary>
    /// The home-found flag returns as a short and the two home edges as doubles.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_ReadFilterHomeInfo(ref short lpbHomeFound, ref double pdHomeLeft, ref double pdHomeRight);

    /// <summary>
    /// Units per revolution and filter spacing return as two doubles.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_ReadFilterChangerInfo(ref double pdUnitsPerRev, ref double pdFilterSpacing);

    /// <summary>
    /// Each filter offset is set and read as a double by position.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_SetFilterOffset(int nPosition, double dOffset);

    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_GetFilterOffset(int nPosition, ref double pdOffset);

    /// <summary>
    /// Setting the filter location takes an int position.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_SetFilterLocation(int nPosition);

    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_ClearFilterHomeInfo(ref object @void);

    /// <summary>
    /// The changer is selected by an int, and the current one is read back through a ref int.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_SelectFilterChanger(int nChanger);

    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_GetFilterChanger(ref int pnChanger);

    /// <summary>
    /// The changer count returns as an int through the ref.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_GetFilterChangerCount(ref int pnChangers);

    /// <summary>
    /// The info calls pair a changer with a card and an axis ID, both as ints.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_GetFilterChangerInfo(int nChanger, ref int pnCard, ref int pnAxisID);

    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_SetFilterChangerInfo(int nChanger, int nCard, int nAxisID);

    /// <summary>
    /// Detection returns as a short flag.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_IsFilterChangerDetected(int nChanger, ref short pbDetected);

    /// <summary>
    /// The control configuration is an int per changer, set by value and read through a ref.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_SetFilterChangerConfig(int nChanger, int nControl);

    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_GetFilterChangerConfig(int nChanger, ref int pnControl);

    /// <summary>
    /// Cruise and ramp are set per changer as ints and read back through refs.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_SetFilterChangerCruise(int nChanger, int nCruise);

    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_GetFilterChangerCruise(int nChanger, ref int pnCruise);

    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_SetFilterChangerRamp(int nChanger, int nRamp);

    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_GetFilterChangerRamp(int nChanger, ref int pnRamp);

    /// <summary>
    /// One shutter is set by position. The get form returns the position first through the ref,
    /// then takes the shutter.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_SetShutter(int nPosition, int nShutter);

    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_GetShutter(ref int pnPosition, int nShutter);

    /// <summary>
    /// nStates and nStateMask are ints that can be built from the SHUTTER bits. The getter returns
    /// the state word as an int.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_SetShutterMulti(int nStates, int nStateMask);

    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_GetShutterMulti(ref int pnStates);

    /// <summary>
    /// The ushort array is blittable, so the runtime pins it and passes the address of its first
    /// element. nDataLen supplies the count, because the native side receives no length, and it
    /// should not exceed Data.Length.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_WriteDataMemory(ushort Addr, ushort[] Data, int nDataLen);

    /// <summary>
    /// The command is a 16-bit unsigned value.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_DSPCommand(ushort CmdID);

    /// <summary>
    /// This returns the command, return code and a text description. szDesc must be pre-sized to at
    /// least nLen characters. It is separate from the system error captured by SetLastError.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_GetLastError(ref int pnCmd, ref int pnRetCode, [MarshalAs(UnmanagedType.VBByRefStr)] ref string szDesc, int nLen);

    /// <summary>
    /// The enable flag is passed as an int, not a bool.
    /// </summary>
    [DllImport("oasis4i", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    public static extern int OI_EnableMsgReportDlg(int bEnabled);
  }
}
