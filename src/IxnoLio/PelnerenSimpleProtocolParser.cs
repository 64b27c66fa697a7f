/*
 * Checks and decodes the space-separated text packets a ratemeter sends in ratemeter (RM),
 * alpha-beta (AB) or dose-rate (DR) mode. ParseReceivedString splits the string on whitespace,
 * checks the CRC, picks the mode from the first token, then reads tokens by position. IsValid is
 * set after each step, and the parse stops at the first failure. Stored readings are overwritten
 * only by packets that pass the checks for them, so a property can still hold a value from an
 * earlier packet or another mode.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

// Example Simple Ratemeter Response Strings:                                                                                           1         2         3         4         5         6         7         8         9         0
// Example Simple Ratemeter Response Strings:                                                                               12345678901234567890123456789012345678901234567890123456789012345678901234567890123456789
// Ratemeter Format:                                        RM 0101 1 DIS03 DBA00 |G    243 CPS 49.35 6609
// Alpha-Beta Format:                                       AB 0101 1 DIS03 DBA00 |G   1102 CPS 124 CPS |A 450   CPS 10.25 CPS |B 652 CPS 57.85 LPS 1502

// Example Dose Rate Response Strings:                                                                                                  1         2         3         4         5         6         7         8         9         0
// Example Dose Rate Response Strings:                                                                                      12345678901234567890123456789012345678901234567890123456789012345678901234567890123456789
// Example DoseRate Format:                                 DR 0101 1 DIS03 DBA00 |D   4563 nS/h  6523    

namespace IxnoLio
{
    public class PelnerenSimpleProtocolParser : ReceivedCommsStringParser
    {
        public bool IsValid { get; private set; }
        
        /// <summary>
        /// A count unit token must match one of these exactly, so "cps" is rejected.
        /// </summary>
        private string[] CountsUnitStrings = new[] { "CPS", "CPM"};
        private string[] DoseRateUnitStrings = new[] { "nSv/h", "uSv/h", "mSv/h", "Sv/h" };
		private int unitSerialNumber;
		public int UnitSerialNumber { get { return unitSerialNumber; } }

        private int highVoltage;
        public int HighVoltage { get { return highVoltage; } }
        private int batteryVoltage;
        public int BatteryVoltage { get { return batteryVoltage; } }

        private bool grossOverrange;
		public bool GrossOverrange { get { return grossOverrange; } }

        private double grossCount;
		public double GrossCount { get { return grossCount; } }

        private string grossCountString;
		public string GrossCountString { get { return grossCountString; } }

        private string grossUnitString;
		public string GrossUnitString { get { return grossUnitString; } }

        private bool alphaOverrange;
		public bool AlphaOverrange { get { return alphaOverrange; } }

        private double alphaCount;
		public double AlphaCount { get { return alphaCount; } }

        private string alphaCountString;
		public string AlphaCountString { get { return alphaCountString; } }

        private string alphaUnitString;
		public string AlphaUnitString { get { return alphaUnitString; } }

        private bool betaOverrange;
		public bool BetaOverrange { get { return betaOverrange; } }

        private double betaCount;
		public double BetaCount { get { return betaCount; } }

        private string betaCountString;
		public string BetaCountString { get { return betaCountString; } }

        private string betaUnitString;
		public string BetaUnitString { get { return betaUnitString; } }

        private bool doseRateOverrange;
		public bool DoseRateOverrange { get { return doseRateOverrange; } }

        private double doseRate;
		public double DoseRate { get { return doseRate; } }

        private string doseRateString;
		public string DoseRateString { get { return doseRateString; } }

        private string doseRateUnitString;
		public string DoseRateUnitString { get { return doseRateUnitString; } }

        public ModeSpecifier ResponseMode { get; private set; }

        /// <summary>
        /// Only these three exact upper-case tokens are accepted; anything else leaves ResponseMode
        /// Unknown and fails the parse.
        /// </summary>
        private bool SetResponseMode(string str)
        {
            ResponseMode = ModeSpecifier.Unknown;
            switch (str)
            {
                case "RM":
                    ResponseMode = ModeSpecifier.Ratemeter;
                    break;
                case "AB":
                    ResponseMode = ModeSpecifier.AlphaBeta;
                    break;
                case "DR":
                    ResponseMode = ModeSpecifier.DoseRate;
                    break;
            }
            return (ResponseMode != ModeSpecifier.Unknown);
        }

        /// <summary>
        /// The literal token "Overrange" counts as a good value, but parsedDouble is then left
        /// unchanged, so it still holds the earlier reading. When a number is rejected, TryParse
        /// sets parsedDouble to 0 and parsedStringOut is left unchanged. Numbers are parsed in the
        /// invariant format the ratemeter sends, whatever the current culture.
        /// </summary>
        private bool ParseDoubleValue(string st, ref string parsedStringOut, ref bool Overrange, ref double parsedDouble)
        {
            Overrange = (st == "Overrange");
            if (Overrange)
            {
                parsedStringOut = st;
                return true;
            }
            if (double.TryParse(st, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out parsedDouble))
            {
                parsedStringOut = st;
                return true;
            }
            return false;
        }

		public override void ParseReceivedString()
        {
            IsValid = !string.IsNullOrEmpty(ReceivedString);

            if (!IsValid)
                return;

			string[] st;
			// Splitting happens before the CRC check; leading whitespace would give an empty first
			// token and then fail the mode check.
			string[] pa = System.Text.RegularExpressions.Regex.Split(ReceivedString, @"\s+"); 

            IsValid = RatemeterStringCRC.IscrcOK(ReceivedString);
            if (!IsValid)
                return;

            IsValid = SetResponseMode(pa[0]);
            if (!IsValid)
                return;

            // Mode is known before this point so the expected token count can be chosen: 9 for RM
            // and DR, 15 for AB. The final token (pa[8] or pa[14]) and pa[2] are never read.
            switch (ResponseMode)
            {
                case ModeSpecifier.Ratemeter:
                case ModeSpecifier.DoseRate:
                    IsValid = pa.Count() == 9;
                    break;
                case ModeSpecifier.AlphaBeta:
                    IsValid = pa.Count() == 15;
                    break;
				default: break;
            }
            if (!IsValid)
                return;

            // The serial is hex: "0101" gives 257. Eight digits with the top bit set give a
            // negative int, since AllowHexSpecifier keeps the raw bits.
            IsValid = int.TryParse(pa[1], NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out unitSerialNumber);
            if (!IsValid)
                return;

            // Only the text before the first 'V' is parsed, so "500V" gives 500; a token without a
            // 'V' is parsed whole.
            st = pa[3].Split('V');
            IsValid = int.TryParse(st[0], out highVoltage);
            if (!IsValid)
                return;

            // Splits on the two-character "mV", so "6400mV" gives 6400.
            st = Regex.Split(pa[4], "mV");
            IsValid = int.TryParse(st[0], out batteryVoltage);
            if (!IsValid)
                return;

            if (IsValid) // Gross
            {
                // RM and AB share the gross layout at tokens 5 to 7: the "|G" marker, then the
                // value, then the unit.
                if ((ResponseMode == ModeSpecifier.Ratemeter) || (ResponseMode == ModeSpecifier.AlphaBeta))
                {
                    IsValid = pa[5] == "|G";  // Gross count type
                    if (IsValid)
                        IsValid = ParseDoubleValue(pa[6], ref grossCountString, ref grossOverrange, ref grossCount);
                    if (IsValid)
                        IsValid = CountsUnitStrings.Contains(pa[7]);
                    if (IsValid)
                        grossUnitString = pa[7];
                }
            }

            // The alpha and beta groups follow the gross group in the same marker, value, unit
            // layout, at tokens 8 to 10 and 11 to 13.
            if (IsValid && (ResponseMode == ModeSpecifier.AlphaBeta))
            {
                IsValid = pa[8] == "|A";  // Alpha count type
                if (IsValid)
                    IsValid = ParseDoubleValue(pa[9], ref alphaCountString, ref alphaOverrange, ref alphaCount);
                if (IsValid)
                    IsValid = CountsUnitStrings.Contains(pa[10]);
                if (IsValid)
                    alphaUnitString = pa[10];

                if (IsValid)
                    IsValid = pa[11] == "|B";  // Beta count type
                if (IsValid)
                    IsValid = ParseDoubleValue(pa[12], ref betaCountString, ref betaOverrange, ref betaCount);
                if (IsValid)
                    IsValid = CountsUnitStrings.Contains(pa[13]);
                if (IsValid)
                    betaUnitString = pa[13];
            }

            // DR packets use tokens 5 to 7 as "|D", the value and a dose-rate unit, in place of
            // the gross group.
            if (IsValid && (ResponseMode == ModeSpecifier.DoseRate))
            {
                IsValid = pa[5] == "|D";
                if (IsValid)
                    IsValid = ParseDoubleValue(pa[6], ref doseRateString, ref doseRateOverrange, ref doseRate);
                if (IsValid)
                    IsValid = DoseRateUnitStrings.Contains(pa[7]);
                if (IsValid)
                    doseRateUnitString = pa[7];
            }
        }
    }
}
