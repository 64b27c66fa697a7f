using System;
using System.Linq;
using System.Globalization;

namespace IxnoLio
{
    // This code is transcribed from a QBasic program.
    // Said code was used to power the RM_414 Ratemeter software (which was originally designed to work with the Pelneren R-414 ratemeter)
    public static class RatemeterStringCRC
    {
        /// <summary>
        /// The CRC is written as this many hex digits, which fit a 16 bit value (FFFF = 65535).
        /// </summary>
        public const int CRCLength = 4;
       
        // The routine below takes a char c, and XORs it with the 16 bit crc16, returning a new 16 bit crc16
        // Each time this routine is called crc16 is set to the value returned from this routine, and the routine is then called with a
        // new character, the next character in the string being evaluated.
        // When all characters in the string are processed, the resulting 16 bit value contains the CRC, with which a test can be made to check the
        // integrity of the received data.
        
        // the passed variables here are used as 16 bit unsigned ints
        private static UInt16 MathBoxCRC16Char(UInt16 crc16, char c)
        {
            // Only the low 8 bits of the char are used, because the loop below runs 8 times;
            // higher bits of a wide char do not affect the result.
            UInt16 r1 = c;  //convert the char being passed in, into an unsigned int and store in r1 for the XOR operation below
            int temp = 0;

            // calculates 8 new crc values, one for every bit in the received character c
            for (int i = 0; i < 8; i++)
            {
                // XOR the current value of r1 with the current value of crc16 and keep only the lowest bit.
                temp = (crc16 ^ r1) & 1;  //value is 0 or 1

                // if the lowest bit of the result is '1' do the following
                if (temp > 0)
                {
                    // the following operation shifts the value of crc16 by 1 bit to the right (a division by 2) then Exclusive ORs it with the hex value 0xA001 i.e. 1010 0000 0000 0001 in binary.
                    crc16 = (UInt16)(crc16 >> 1 ^ 40961);
                }
                // else this happens
                else   
                {
                   // if the result of the masked XOR in temp = 0,
                   // Shift the value of crc16 1 bit to the right. This essentially performs a division by 2 on the number in crc16             
                   crc16 >>= 1;
                }
                // shift the character value one bit to the right. This essentially performs a division by 2 on the number in r1
                r1 >>= 1;
                // when the for loop executes 8 times every bit of the character will have been processed
            }
            // at the end of the 8 shift operations in r1 and updates in crc16 the crc16 value is returned
            return crc16;
        }

        // Calculates for a string s a single UInt16 crc16 number, processing the characters one by one.
        public static UInt16 StringBoxCRC16String(string s)
        {
            // Starts from 0, so an empty string gives a CRC of 0.
            UInt16 outputCRC16 = 0;    // the value returned when the following runs
            foreach ( char c in s) // for each character in the string s...
            {
                outputCRC16 = MathBoxCRC16Char(outputCRC16, c);   // calculate the 16 bit CRC value from the character c
            } // repeat for all characters in the string s

            return outputCRC16; // return the 16 bit CRC value of the string s
        } // return value will be a number in the range 0 to 65535

        /// <summary>
        /// When passed a string containing a pelneren check string, this function calculates the 16 bit CRC number for the
        /// passed string, and compares it with the 16 bit code that resides in the 4 characters before the last character of the passed string.
        /// This function is used to validate messages received from the pelneren radioactivity monitor.
        /// </summary>
        /// <param name="s">The Received string for which the integrity check is required</param>
        /// <returns>bool value indicating if the received pelneren string data had its integirty maintained or not.</returns>
        public static bool IscrcOK(string s)
        {
            // Null or empty input is a failed check, never an exception.
            if (String.IsNullOrEmpty(s))
            {
                return false;
            }
            UInt16 temp;
            int i = s.Length;   //the total number of characters in the passed string, e.g. 1248

            // The shortest accepted string is 8 characters: one checksummed character, two skipped
            // characters, four CRC digits and one final character.
            if (i < CRCLength + 3 + 1)
            {
                return false;
            }
            // starting at the rightmost character position in the string passed in (-1 because i begins at 1 not 0), proceed left by the length of the crc number (4 characters).
            // if the characters cannot be converted to the correct wide hexadecimal format, then return false (read in the CRC characters).

            //Starting at the right hand side of the string counting upto and including 4 characters inwards, we parse that 4 characters string into 16 bit unsigned int. The Culture-specific information used is the "Invariant Culture" which 
            //corresponds to attributes of the culture of the English language that is not region specific
            //Example: string s = 1279C942 
            // 1279 is the actual message code
            //C942 is the actual CRC number used for this example, where temp = 51522, the value will be returned in the "temp" variable
            
            if (!ushort.TryParse(s.Substring(i - CRCLength - 1, CRCLength), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out temp))
            {
                return false;
            }
            
            // now we send the message code characters (eg s = 1279 ) from position 0 to position [i - CRCLength - 3] into the StringBoxCRC16String Method (which
            // returns the 16bit crc number to compare with the temp variable).
            //
            // note: we subtract [CRCLength + 3] places because we dont want to include -1 for (testing the crc), don't want [CRCLength] places for checking the CRC and 
            // also dont wan't to subtrac 1 for the comma that follows the message code
            // e.g. the full received string is 1279,C942. we want the pull out from position 0 to position [9 -4 -3] - i.e. only the sting 1279 
            if (StringBoxCRC16String(s.Substring(0, i - CRCLength - 3)) != temp)  // if the value returned from StringBoxCRC16String is NOT EQUAL to the value passed in string s (EG. 1279,C942),  return false
            {
                return false;
            }
            
            return true;
        }
    }
}
