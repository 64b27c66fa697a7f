/*
 * Checks and decodes one fixed-width, hex-encoded status packet from a ratemeter into typed
 * readings. ParseReceivedString runs a chain of checks (non-empty, exact length, CRC, hex split,
 * known mode, non-NaN floats) and stops at the first failure with IsValid false.
 * SplitReceivedStringToUintArray cuts the string into fieldArray using the widths in fieldlength.
 * ParseReceivedString then copies chosen fields into the flag, count, unit and voltage fields that
 * the public properties read. Nothing is cleared at the start of a parse, so after a failed parse
 * the properties still hold values from earlier packets.
 */
using System;
using System.Globalization;

namespace IxnoLio
{
    public class PelnerenEnhancedProtocolParser : ReceivedCommsStringParser
    {
        /// <summary>
        /// The widths in fieldlength add up to 155, so the last 7 characters are not split into
        /// fields, though the CRC check still sees the whole string.
        /// </summary>
        private const int RequiredReceivedStringLength = 162;
        /// <summary>
        /// Must equal the number of entries in fieldlength, since SplitReceivedStringToUintArray
        /// indexes that array up to this count.
        /// </summary>
        private const int fieldCount = 44;

        public bool IsValid { get; private set; }

        public uint CommsStreamVersion { get; set; }

        public uint MajorSoftwareVersion { get; set; }

        public uint MinorSoftwareVersion { get; set; }

        private uint unitSerialNumber;

        public uint UnitSerialNumber
        {
            get { return unitSerialNumber; }
        }

        public ModeSpecifier ResponseMode { get; private set; }

        /// <summary>
        /// A unit index picks an entry here: 0 is CPS, 1 CPM, 2 Sv/h, 3 Sv; GetCountsString turns
        /// any other index into an empty string.
        /// </summary>
        private string[] CountsUnitStrings = new[] {"CPS", "CPM", "Sv/h", "Sv"};

        private float highVoltage;

        public float HighVoltage
        {
            get { return highVoltage; }
        }

        /// <summary>
        /// The "0" format rounds to a whole number, so 512.6 shows as "513".
        /// </summary>
        public string HighVoltageString
        {
            get { return highVoltage.ToString("0"); }
        }

        private float batterymilliVoltage;

        public float BatterymilliVoltage
        {
            get { return batterymilliVoltage; }
        }

        public string BatterymilliVoltageString
        {
            get { return batterymilliVoltage.ToString("0"); }
        }

        #region FlagsSerial

        /// <summary>
        /// Bit positions within the hex value of field 8; bits with no member here are kept in
        /// flagsSerial, but no property reads them.
        /// </summary>
        [Flags]
        private enum FlagsSerial : uint
        {
            Backlight = 1 << 0,
            Charging = 1 << 1,
            Background = 1 << 2,
            Deadtime = 1 << 3,
            Startup = 1 << 4,
            Plateau = 1 << 5,
            Modechange = 1 << 6,
            Animation = 1 << 7,
        }

        public bool IsDeadtimeCorrected
        {
            get { return flagsSerial.HasFlag(FlagsSerial.Deadtime); }
        }

        #endregion

        #region FlagsFault

        [Flags]
        private enum FlagsFault : uint
        {
            NVR = 1 << 0,
            HighVoltage = 1 << 1,
            Battery = 1 << 2,
        }

        public bool NVRFault
        {
            get { return flagsFault.HasFlag(FlagsFault.NVR); }
        }

        public bool HighVoltageFault
        {
            get { return flagsFault.HasFlag(FlagsFault.HighVoltage); }
        }

        public bool BatteryFault
        {
            get { return flagsFault.HasFlag(FlagsFault.Battery); }
        }

        #endregion

        #region FlagsOverrange

        [Flags]
        private enum FlagsOverrange : uint
        {
            ProbeLimitExceeded = 1 << 0,
            HardwareOverrange = 1 << 1,
            AlphaOverrange = 1 << 2,
            BetaOverrange = 1 << 3,
            GrossOverrange = 1 << 4,
            AlphaSaturated = 1 << 5,
            BetaSaturated = 1 << 6,
            GrossSaturated = 1 << 7,
        }

        public bool Overrange_Probe
        {
            get { return flagsOverrange.HasFlag(FlagsOverrange.ProbeLimitExceeded); }
        }

        public bool Overrange_ProbeHardwareDetection
        {
            get { return flagsOverrange.HasFlag(FlagsOverrange.HardwareOverrange); }
        }

        public bool Overrange_Alpha
        {
            get { return flagsOverrange.HasFlag(FlagsOverrange.AlphaOverrange); }
        }

        public bool Overrange_Beta
        {
            get { return flagsOverrange.HasFlag(FlagsOverrange.BetaOverrange); }
        }

        public bool Overrange_Gross
        {
            get { return flagsOverrange.HasFlag(FlagsOverrange.GrossOverrange); }
        }

        public bool Overrange_AlphaSaturated
        {
            get { return flagsOverrange.HasFlag(FlagsOverrange.AlphaSaturated); }
        }

        public bool Overrange_BetaSaturated
        {
            get { return flagsOverrange.HasFlag(FlagsOverrange.BetaSaturated); }
        }

        public bool Overrange_GrossSaturated
        {
            get { return flagsOverrange.HasFlag(FlagsOverrange.GrossSaturated); }
        }

        #endregion

        #region FlagsAlarm

        /// <summary>
        /// Bit 0 has no member, so a packet with only bit 0 set in field 12 makes every alarm
        /// property false.
        /// </summary>
        [Flags]
        private enum FlagsAlarm : uint
        {
            AnyAlphaBetaGrossAlarm = 1 << 1,
            Alpha = 1 << 2,
            Beta = 1 << 3,
            Gross = 1 << 4,
        }

        public bool Alarm_AnyAlphaBetaGrossAlarm
        {
            get { return flagsAlarm.HasFlag(FlagsAlarm.AnyAlphaBetaGrossAlarm); }
        }

        public bool Alarm_Alpha
        {
            get { return flagsAlarm.HasFlag(FlagsAlarm.Alpha); }
        }

        public bool Alarm_Beta
        {
            get { return flagsAlarm.HasFlag(FlagsAlarm.Beta); }
        }

        public bool Alarm_Gross
        {
            get { return flagsAlarm.HasFlag(FlagsAlarm.Gross); }
        }

        #endregion

        /// <summary>
        /// Raw flag values cast straight from fieldArray after the mode check passes; the bool
        /// properties above test single bits with HasFlag.
        /// </summary>
        private FlagsSerial flagsSerial;
        private FlagsFault flagsFault;
        private FlagsOverrange flagsOverrange;
        private FlagsAlarm flagsAlarm;

        private float trueGrossCount;
        private float grossCount;
        private uint grossUnitIndex;

        private float alphaCount;
        private uint alphaUnitIndex;

        private float betaCount;
        private uint betaUnitIndex;

        public float TrueGrossCount {get { return trueGrossCount; }}
        public float GrossCount {get { return grossCount; }}       
        /// <summary>
        /// One decimal place, using the current culture's decimal separator: 12.34 becomes "12.3".
        /// </summary>
        public string GrossCountString {get { return grossCount.ToString("0.0"); }}        
        public string GrossUnitString {get { return GetCountsString(grossUnitIndex); }}        
        public float AlphaCount {get { return alphaCount; }}        
        public string AlphaCountString { get { return alphaCount.ToString("0.0"); } }        
        public string AlphaUnitString {get { return GetCountsString(alphaUnitIndex); }}        
        public float BetaCount { get { return betaCount; } }        
        public string BetaCountString { get { return betaCount.ToString("0.0"); } }        
        public string BetaUnitString {get { return GetCountsString(betaUnitIndex); }}

        /// <summary>
        /// Unit fields are two hex digits wide, so the index can be 0 to 255; anything from 4 up
        /// returns an empty string instead of throwing.
        /// </summary>
        private string GetCountsString(uint index)
        {
            if (index >= CountsUnitStrings.GetLength(0))
                return string.Empty;
            
            return CountsUnitStrings[index];
        }

		/// <summary>
		/// The mode comes from a one-digit hex field (0 to 15); any value that ModeSpecifier does
		/// not define becomes Unknown, and the parse then fails.
		/// </summary>
		private bool SetResponseMode(int mode)
        {
            ResponseMode = Enum.IsDefined(typeof(ModeSpecifier), mode) ? (ModeSpecifier)mode : ModeSpecifier.Unknown;
            return (ResponseMode != ModeSpecifier.Unknown);
        }

        /// <summary>
        /// Reads the 32 bits of u as an IEEE 754 single; GetBytes and ToSingle use the same byte
        /// order, so 0x3F800000 gives 1.0f. NaN patterns are rejected, but infinities pass as
        /// valid.
        /// </summary>
        private bool GetSingleValueFromUint(uint u, out float singleValue)
        {
            try
            {
                Byte[] bytes = BitConverter.GetBytes(u);
                singleValue = BitConverter.ToSingle(bytes, 0);
                if (Single.IsNaN(singleValue))
                    return false;

                return true;
            }
            catch
            {
                singleValue = 0;
                return false;
            }
        }

        /// <summary>
        /// Walks the string left to right, advancing by each field's width. A field that is not
        /// plain hex (no prefix, no spaces) sets ok to false, but the loop goes on, and that slot
        /// keeps whatever the previous packet left there. Substring stays in range only because
        /// ParseReceivedString has already checked the length.
        /// </summary>
        private bool SplitReceivedStringToUintArray()
        {
            string st;
            uint u = 0;
            bool ok = true;
            int strpointer = 0;
            for (int n=0; n<fieldCount; n++)
            {
                st = ReceivedString.Substring(strpointer, fieldlength[n]);
                if (!uint.TryParse(st, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out u))
                    ok = false;
                else
                    fieldArray[n] = u;

                strpointer += fieldlength[n];
            }
            return ok;
        }

        private uint[] fieldArray = new uint[fieldCount];
        /// <summary>
        /// Offsets come from summing the widths: field 3 (serial) starts at 1+1+2=4 and is 4 wide,
        /// while field 14 starts at 27 and is 8 wide.
        /// </summary>
        private int[] fieldlength = new[] { 1, 1, 2, 4, 1, 1, 1, 2, 2, 2, 2, 2, 2, 4, 8, 8, 2, 2, 2, 8, 8, 2, 2, 2, 8, 8, 2, 2, 2, 8, 8, 2, 2, 2, 8, 8, 2, 2, 2, 4, 4, 4, 4, 2};
        
        /// <summary>
        /// Each check assigns IsValid and returns on false, so later fields are not touched. A
        /// failure part way through leaves a mix: for example, trueGrossCount can be updated while
        /// grossCount still holds the previous packet's value.
        /// </summary>
        public override void ParseReceivedString()
        {
            IsValid = !string.IsNullOrEmpty(ReceivedString);
            if (!IsValid)
                return;

            IsValid = ReceivedString.Length == RequiredReceivedStringLength;
            if (!IsValid)
                return;

            // The CRC is checked over the whole string before any field is decoded, so a corrupted
            // packet never reaches fieldArray.
            IsValid = RatemeterStringCRC.IscrcOK(ReceivedString);
            if (!IsValid)
                return;

            IsValid = SplitReceivedStringToUintArray();
            if (!IsValid)
                return;

			// Only fields 0 to 4, 8 to 10, 12, 14, 15, 18, 20, 23, 25, 28, 30 and 35 are read; the
			// others are split but never used.
			CommsStreamVersion = fieldArray[0];
            MajorSoftwareVersion = fieldArray[1];
            MinorSoftwareVersion = fieldArray[2];

			unitSerialNumber = fieldArray[3];

			IsValid = SetResponseMode(Convert.ToInt32(fieldArray[4]));
            if (!IsValid)
                return;

            flagsSerial = (FlagsSerial)fieldArray[8];
            flagsFault = (FlagsFault)fieldArray[9];
            flagsOverrange = (FlagsOverrange)fieldArray[10];
            flagsAlarm = (FlagsAlarm)fieldArray[12];

            // Each count is a float bit pattern in an 8-digit field, with its unit index three
            // fields later: gross 15→18, alpha 20→23, beta 25→28.
            IsValid = GetSingleValueFromUint(fieldArray[14], out trueGrossCount);
            if (!IsValid)
                return;
            IsValid = GetSingleValueFromUint(fieldArray[15], out grossCount);
            if (!IsValid)
                return;
            grossUnitIndex = fieldArray[18];

            IsValid = GetSingleValueFromUint(fieldArray[20], out alphaCount);
            if (!IsValid)
                return;
            alphaUnitIndex = fieldArray[23];

            IsValid = GetSingleValueFromUint(fieldArray[25], out betaCount);
            if (!IsValid)
                return;
            betaUnitIndex = fieldArray[28];

            IsValid = GetSingleValueFromUint(fieldArray[30], out batterymilliVoltage);
            if (!IsValid)
                return;

            // This is the final step, so IsValid ends up true only if the high-voltage pattern is
            // also not NaN.
            IsValid = GetSingleValueFromUint(fieldArray[35], out highVoltage);
        }
    }
}
