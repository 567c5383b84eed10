/*
 * Turns textual OBIS codes into six-byte arrays, and turns six-byte logical names back into a
 * readable description of each octet. ParseObisStr accepts three hex forms: 12 bare hex digits, or
 * the same digits prefixed by X or 0X. It also accepts six decimal octets split on any configured
 * separator character. ParseObjectDefinitionStr reuses ParseObisStr after peeling off a leading
 * class id. GetLnInfo builds one text line per octet A–F, and each line calls a private lookup
 * that may also read earlier octets, because the meaning of C, D and E depends on A, B, C and D.
 * The separator set, line break string and indent character are static fields shared by every
 * caller, so changing them through the setters affects all later parsing and formatting in the
 * process.
 */
using System;
using System.Globalization;
using System.Text;

namespace SelraNix
{
    /// <summary>
    /// Static class to parse OBIS addresses
    /// </summary>
    public static class ObisParser
    {
        /// <summary>
        /// The defaults cover both the dotted form and the "A-B:C.D.E*F" form, and any separator
        /// may appear in any position. So "1-0:1.8.0*255" and "1.0.1.8.0.255" split the same way.
        /// The array is handed straight to string.Split by both parse methods, so replacing it
        /// changes how both of them cut their input.
        /// </summary>
        private static char[] _octetSeparator = new char[] { '.', ',', ';', '-', ':', '*' };
        /// <summary>
        /// Appended after each of the six description lines in GetLnInfo, the last one included.
        /// </summary>
        private static string _newLineString = Environment.NewLine;
        /// <summary>
        /// Repeated level times at the start of every GetLnInfo line to indent nested output.
        /// </summary>
        private static char _levelCharacter = '\t';

        /// <summary>
        /// Sets octet separators
        /// </summary>
        public static void SetOctetSeparators(char[] separators)
        {
            // Stores the caller's array itself, not a copy, so later edits to that array also
            // change how strings are split.
            _octetSeparator = separators;
        }

        /// <summary>
        /// Sets octet separators
        /// </summary>
        public static void SetOctetSeparators(string separators)
        {
            // Each character of the string becomes one separator; for example ".:" lets both '.'
            // and ':' divide octets. The string is converted with ToCharArray, so a null string
            // throws here.
            SetOctetSeparators(separators.ToCharArray());
        }

        /// <summary>
        /// New line string
        /// </summary>
        public static string NewLineString
        {
            // Read by GetLnInfo on every call, so a change applies to the next description built.
            get { return _newLineString; }
            // Setting null leaves the lines unseparated, because StringBuilder.Append ignores a
            // null string.
            set { _newLineString = value; }
        }

        /// <summary>
        /// Level character
        /// </summary>
        public static char LevelCharacter
        {
            get { return _levelCharacter; }
            // Setting a space, for example, indents GetLnInfo output with spaces instead of tabs.
            set { _levelCharacter = value; }
        }

        /// <summary>
        /// Octet separators
        /// </summary>
        public static string OctetSeparators
        {
            get
            {
                // Builds a new string from the current array, so editing the returned value has no
                // effect on the separators.
                return new string(_octetSeparator);
            }
            set
            {
                // Goes through the string overload, which stores a freshly created char array.
                SetOctetSeparators(value);
            }
        }
        
        /// <summary>
        /// Parses six octet OBIS code
        /// </summary>
        /// <param name="s">OBIS string</param>
        /// <returns>OBIS code</returns>
        public static byte[] ParseObisStr(string s)
        {
            // Trimming and upper-casing let the prefix and hex digits match regardless of case;
            // for example " x0100010800ff " becomes "X0100010800FF". s must not be null, because
            // Trim is called on it directly.
            s = s.Trim().ToUpper();

            // Exactly 12 characters is tried as bare hex first, two digits per octet. A
            // 12-character string made only of digits is therefore read as hex and never as
            // decimal octets.
            if (s.Length == 12)
            {
                // Stays true only if every character is 0–9 or A–F; otherwise the hex branch is
                // skipped and the string falls through to the separator split.
                bool h = true;

                foreach (char c in s)
                {
                    if (!char.IsDigit(c) &&
                        c != 'A' && c != 'B' && c != 'C' && c != 'D' &&
                        c != 'E' && c != 'F')
                    {
                        // One bad character is enough to stop. For example, "1.0.1.8.0.25" is also
                        // 12 characters long, fails this check, and is parsed by the split below.
                        h = false;

                        break;
                    }
                }

                if (h)
                {
                    byte[] arrayOut = new byte[6];

                    for (int i = 0; i < 6; ++i)
                    {
                        // Octet i comes from characters 2i and 2i+1, so "0100010800FF" gives {1,
                        // 0, 1, 8, 0, 255}.
                        if (!byte.TryParse(s.Substring(2 * i, 2), NumberStyles.AllowHexSpecifier, null, out arrayOut[i]))
                        {
                            return null;
                        }
                    }

                    return arrayOut;
                }
            }
            else if (s.Length == 13 && s[0] == 'X')
            {
                // A 13-character string starting with X skips the prefix, so octet i sits at
                // characters 1+2i and 2+2i. No character pre-check is done here. A non-hex pair
                // makes TryParse fail, and null is returned without trying the separator split.
                byte[] arrayOut = new byte[6];

                for (int i = 0; i < 6; ++i)
                {
                    if (!byte.TryParse(s.Substring(1 + 2 * i, 2), NumberStyles.AllowHexSpecifier, null, out arrayOut[i]))
                    {
                        return null;
                    }
                }

                return arrayOut;
            }
            else if (s.Length == 14 && s[0] == '0' && s[1] == 'X')
            {
                // A 14-character string starting with 0X uses offset 2 to drop the prefix, which
                // AllowHexSpecifier would not accept; "0X0100010800FF" yields {1, 0, 1, 8, 0,
                // 255}.
                byte[] arrayOut = new byte[6];

                for (int i = 0; i < 6; ++i)
                {
                    if (!byte.TryParse(s.Substring(2 + 2 * i, 2), NumberStyles.AllowHexSpecifier, null, out arrayOut[i]))
                    {
                        return null;
                    }
                }

                return arrayOut;
            }

            string[] sSplit;

            // Every separator occurrence splits, and adjacent separators leave an empty part. So
            // "1..0.1.8.0.255" yields seven parts and is rejected by the count check.
            sSplit = s.Split(_octetSeparator);

            // Only exactly six parts are accepted; five or seven parts return null.
            if (sSplit.Length == 6)
            {
                byte[] arrayOut = new byte[6];

                for (int i = 0; i < 6; ++i)
                {
                    // Each part is trimmed and parsed as a decimal byte, so spaces around octets
                    // are allowed, while values above 255 or non-numeric text return null.
                    // Example: "1-0:1.8.0*255" gives {1, 0, 1, 8, 0, 255}.
                    if (!byte.TryParse(sSplit[i].Trim(), out arrayOut[i]))
                    {
                        return null;
                    }
                }

                return arrayOut;
            }

            // Reached when no hex form applied and the split did not produce six parts.
            return null;
        }
        
        /// <summary>
        /// Parses object definition (class id followed by six octet OBIS code)
        /// </summary>
        /// <param name="s">Object definition string</param>
        /// <returns>Object definition</returns>
        public static ObjectDefinition? ParseObjectDefinitionStr(string s)
        {
            // Null and empty input are rejected before Split is called on s.
            if (string.IsNullOrEmpty(s))
            {
                return null;
            }

            string[] sSplit;

            // The count of 2 splits only at the first separator and leaves the rest intact for
            // ParseObisStr: "3.1.0.1.8.0.255" gives "3" and "1.0.1.8.0.255".
            sSplit = s.Split(_octetSeparator, 2);

            // Fewer than two parts means no separator was found, as with "3" alone.
            if (sSplit.Length != 2)
            {
                return null;
            }

            ushort classId;

            // The class id must be a decimal value from 0 to 65535 after trimming; anything else
            // returns null.
            if (!ushort.TryParse(sSplit[0].Trim(), out classId))
            {
                return null;
            }

            // The remainder may use any form ParseObisStr accepts, so "3:0100010800FF" also works.
            byte[] obis = ParseObisStr(sSplit[1]);

            if (obis == null || obis.Length != 6)
            {
                return null;
            }

            // Example: "3.1.0.1.8.0.255" becomes class id 3 with OBIS {1, 0, 1, 8, 0, 255}.
            return new ObjectDefinition(classId, obis);
        }
        
        /// <summary>
        /// Gets A string
        /// </summary>
        /// <param name="a">A</param>
        /// <returns>A string</returns>
        private static string AtoString(byte a)
        {
            // Maps octet A to the kind of medium it covers. The value 3 and every value from 10
            // upward fall to the default and read as reserved.
            switch (a)
            {
                case 0:
                    return "Abstract objects";
                case 1:
                    return "Electricity related objects";
                case 2:
                    return "Value Added Services object (VAS)";
                case 4:
                    return "Heat cost allocator related objects";
                case 5:
                    return "Cooling related objects";
                case 6:
                    return "Heat related objects";
                case 7:
                    return "Gas related objects";
                case 8:
                    return "Cold water related objects";
                case 9:
                    return "Hot water related objects";
                default:
                    return "Reserved!";
            }
        }

        /// <summary>
        /// Gets B string
        /// </summary>
        /// <param name="b">B</param>
        /// <returns>B string</returns>
        private static string BtoString(byte b)
        {
            // Ranges are checked in rising order: 0 means no channel, 1–64 a numbered channel,
            // 65–127 utility codes, 128–199 manufacturer codes and 200–255 reserved. Example: b =
            // 5 gives "Channel 5".
            if (b == 0)
            {
                return "No channel specified";
            }
            else if (b <= 64)
            {
                return "Channel " + b.ToString();
            }
            else if (b <= 127)
            {
                return "Utility specific codes";
            }
            else if (b <= 199)
            {
                return "Manufacturer specific codes";
            }
            else
            {
                return "Reserved!";
            }
        }

        /// <summary>
        /// Gets C string
        /// </summary>
        /// <param name="c">C</param>
        /// <returns>C string</returns>
        private static string CtoStringAbstract(byte c)
        {
            // Lookup for octet C when A is 0. Only the listed values have names.
            switch (c)
            {
                case 0:
                    return "General purpose COSEM objects";
                case 1:
                    return "COSEM objects of IC \"Clock\"";
                case 2:
                    return "COSEM objects IC \"Modem configuration\" and related IC-s";
                case 10:
                    return "COSEM objects of IC \"Script table\"";
                case 11:
                    return "COSEM objects of IC \"Special days table\"";
                case 12:
                    return "COSEM objects of IC \"Schedule\"";
                case 13:
                    return "COSEM objects of IC \"Activity calendar\"";
                case 14:
                    return "COSEM objects of IC \"Register activation\"";
                case 15:
                    return "COSEM objects of IC \"Single action schedule\"";
                case 16:
                    return "COSEM objects of IC \"Register monitor\"";
                case 20:
                    return "COSEM objects of IC \"IEC local port setup\"";
                case 21:
                    return "Standard readout definitions";
                case 22:
                    return "COSEM objects of IC \"IEC HDLC setup\"";
                case 23:
                    return "COSEM objects of IC \"IEC twisted pair (1)setup\"";
                case 24:
                    return "COSEM objects of M-Bus port setup";
                case 25:
                    return "COSEM objects of IC \"TCP-UDP setup\", \"IPv4 setup\", \"Ethernet setup\", \"PPP setup\", \"GPRS modem setup\", \"SMTP setup\"";
                case 40:
                    return "COSEM objects of IC \"Association SN/LN\"";
                case 41:
                    return "COSEM objects of IC \"SAP assignment\"";
                case 42:
                    return "COSEM logical device name";
                case 65:
                    return "COSEM objects of IC \"Utility tables\"";
                case 93:
                    return "Consortia specific identifiers";
                case 94:
                    return "Country specific identifiers";
                case 96:
                    return "General service entries";
                case 97:
                    return "General error messages";
                case 98:
                    return "General list objects";
                case 99:
                    return "Abstract data profiles";
                case 127:
                    return "Inactive objects";
                default:
                    // Unlisted values from 128 to 199 are manufacturer abstract objects; every
                    // other unlisted value, including 200–255, is reserved.
                    if (c >= 128 && c <= 199)
                    {
                        return "Manufacturer specific COSEM related abstract objects";
                    }
                    else
                    {
                        return "Reserved!";
                    }
            }
        }

        /// <summary>
        /// Gets C string
        /// </summary>
        /// <param name="c">C</param>
        /// <returns>C string</returns>
        private static string CtoStringElectro(byte c)
        {
            // Lookup for octet C when A is 1. Codes 1–20 are totals over all phases, and 21–40,
            // 41–60 and 61–80 repeat that pattern for L1, L2 and L3, each shifted by 20. For
            // example, voltage is 12 for any phase, 32 for L1, 52 for L2 and 72 for L3.
            switch (c)
            {
                case 0:
                    return "General purpose objects";
                case 1:
                    return "ΣLi Active power+ (QI+QIV)";
                case 2:
                    return "ΣLi Active power– (QII+QIII)";
                case 3:
                    return "ΣLi Reactive power+ (QI+QII)";
                case 4:
                    return "ΣLi Reactive power– (QIII+QIV)";
                case 5:
                    return "ΣLi Reactive power QI";
                case 6:
                    return "ΣLi Reactive power QII";
                case 7:
                    return "ΣLi Reactive power QIII";
                case 8:
                    return "ΣLi Reactive power QIV";
                case 9:
                    return "ΣLi Apparent power+ (QI+QIV)";
                case 10:
                    return "ΣLi Apparent power– (QII+QIII)";
                case 11:
                    return "Current : any phase";
                case 12:
                    return "Voltage : any phase";
                case 13:
                    return "ΣLi power factor (calculated from ΣLi Active power and ΣLi Apparent power)";
                case 14:
                    return "Supply frequency";
                case 15:
                    return "ΣLI Active power (abs(QI+QIV)+abs(QII+QIII))";
                case 16:
                    return "ΣLI Active power (abs(QI+QIV)-abs(QII+QIII))";
                case 17:
                    return "ΣLi Active power QI";
                case 18:
                    return "ΣLi Active power QII";
                case 19:
                    return "ΣLi Active power QIII";
                case 20:
                    return "ΣLi Active power QIV";
                case 21:
                    return "L1 Active power+";
                case 22:
                    return "L1 Active power–";
                case 23:
                    return "L1 Reactive power+";
                case 24:
                    return "L1 Reactive power– (QIII+QIV)";
                case 25:
                    return "L1 Reactive power QI";
                case 26:
                    return "L1 Reactive power QII";
                case 27:
                    return "L1 Reactive power QIII";
                case 28:
                    return "L1 Reactive power QIV";
                case 29:
                    return "L1 Apparent power+ (QI+QIV)";
                case 30:
                    return "L1 Apparent power– (QII+QIII)";
                case 31:
                    return "L1 Current";
                case 32:
                    return "L1 Voltage";
                case 33:
                    return "L1 Power factor";
                case 34:
                    return "L1 Supply frequency";
                case 35:
                    return "L1 Active power (abs(QI+QIV)+abs(QII+QIII))";
                case 36:
                    return "L1 Active power (abs(QI+QIV)-abs(QII+QIII))";
                case 37:
                    return "L1 Active power QI";
                case 38:
                    return "L1 Active power QII";
                case 39:
                    return "L1 Active power QIII";
                case 40:
                    return "L1 Active power QIV";
                case 41:
                    return "L2 Active power+";
                case 42:
                    return "L2 Active power–";
                case 43:
                    return "L2 Reactive power+";
                case 44:
                    return "L2 Reactive power– (QIII+QIV)";
                case 45:
                    return "L2 Reactive power QI";
                case 46:
                    return "L2 Reactive power QII";
                case 47:
                    return "L2 Reactive power QIII";
                case 48:
                    return "L2 Reactive power QIV";
                case 49:
                    return "L2 Apparent power+ (QI+QIV)";
                case 50:
                    return "L2 Apparent power– (QII+QIII)";
                case 51:
                    return "L2 Current";
                case 52:
                    return "L2 Voltage";
                case 53:
                    return "L2 Power factor";
                case 54:
                    return "L2 Supply frequency";
                case 55:
                    return "L2 Active power (abs(QI+QIV)+abs(QII+QIII))";
                case 56:
                    return "L2 Active power (abs(QI+QIV)-abs(QII+QIII))";
                case 57:
                    return "L2 Active power QI";
                case 58:
                    return "L2 Active power QII";
                case 59:
                    return "L2 Active power QIII";
                case 60:
                    return "L2 Active power QIV";
                case 61:
                    return "L3 Active power+";
                case 62:
                    return "L3 Active power–";
                case 63:
                    return "L3 Reactive power+";
                case 64:
                    return "L3 Reactive power– (QIII+QIV)";
                case 65:
                    return "L3 Reactive power QI";
                case 66:
                    return "L3 Reactive power QII";
                case 67:
                    return "L3 Reactive power QIII";
                case 68:
                    return "L3 Reactive power QIV";
                case 69:
                    return "L3 Apparent power+ (QI+QIV)";
                case 70:
                    return "L3 Apparent power– (QII+QIII)";
                case 71:
                    return "L3 Current";
                case 72:
                    return "L3 Voltage";
                case 73:
                    return "L3 Power factor";
                case 74:
                    return "L3 Supply frequency";
                case 75:
                    return "L3 Active power (abs(QI+QIV)+abs(QII+QIII))";
                case 76:
                    return "L3 Active power (abs(QI+QIV)-abs(QII+QIII))";
                case 77:
                    return "L3 Active power QI";
                case 78:
                    return "L3 Active power QII";
                case 79:
                    return "L3 Active power QIII";
                case 80:
                    return "L3 Active power QIV";
                case 81:
                    return "Angles";
                case 82:
                    return "Unitless quantity (pulses or pieces)";
                case 83:
                    return "Transformer and line loss quantities";
                case 91:
                    return "L0 current (neutral)";
                case 92:
                    return "L0 voltage (neutral)";
                case 93:
                    return "Consortia specific identifiers";
                case 94:
                    return "Country specific identifiers";
                case 96:
                    return "Electricity-related service entries";
                case 97:
                    return "Electricity-related error messages";
                case 98:
                    return "Electricity list";
                case 99:
                    return "Electricity data profile";
                default:
                    // Unlisted codes such as 84–90, 95 and 100–127 read as reserved unless they
                    // fall in 128–199.
                    if (c >= 128 && c <= 199)
                    {
                        return "Manufacturer specific codes";
                    }
                    else
                    {
                        return "Reserved!";
                    }
            }
        }
        
        /// <summary>
        /// Gets C string
        /// </summary>
        /// <param name="a">A</param>
        /// <param name="c">C</param>
        /// <returns>C string</returns>
        private static string CtoString(byte a, byte c)
        {
            // Only A = 0 and A = 1 have C tables. Any other A yields an empty string, so that
            // output line ends right after the dash.
            switch (a)
            {
                case 0:
                    return CtoStringAbstract(c);
                case 1:
                    return CtoStringElectro(c);
                default:
                    return "";
            }
        }

        /// <summary>
        /// Gets D string
        /// </summary>
        /// <param name="a">A</param>
        /// <param name="c">C</param>
        /// <param name="d">D</param>
        /// <returns>D string</returns>
        private static string DtoString(byte a, byte c, byte d)
        {
            // C = 93 and C = 94 are tested before A, so they describe D the same way for every
            // value of A.
            if (c == 93)
            {
                if (d == 1)
                {
                    return "SELMA consortium (an associated members of the DLMS UA)";
                }
                else
                {
                    return "Reserved!";
                }
            }
            else if (c == 94)
            {
                // For C = 94, D selects a country; unlisted values are reserved.
                switch (d)
                {
                    // http://www.dlms.com/organization/registrationauthorities/countrycodes/index.html
                    case 0:
                        return "Finnish identifiers";
                    case 1:
                        return "USA identifiers";
                    case 2:
                        return "Canadian identifiers";
                    case 7:
                        return "Russian identifiers";
                    case 10:
                        return "Czech identifiers";
                    case 11:
                        return "Bulgarian identifiers";
                    case 12:
                        return "Croatian identifiers";
                    case 13:
                        return "Irish identifiers";
                    case 14:
                        return "Israeli identifiers";
                    case 15:
                        return "Ukraine identifiers";
                    case 16:
                        return "Yugoslavian identifiers";
                    case 27:
                        return "South African identifiers";
                    case 30:
                        return "Greek identifiers";
                    case 31:
                        return "Dutch identifiers";
                    case 32:
                        return "Belgian identifiers";
                    case 33:
                        return "French identifiers";
                    case 34:
                        return "Spanish identifiers";
                    case 35:
                        return "Portuguese identifiers";
                    case 36:
                        return "Hungarian identifiers";
                    case 38:
                        return "Slovenian identifiers";
                    case 39:
                        return "Italian identifiers";
                    case 40:
                        return "Romanian identifiers";
                    case 41:
                        return "Swiss identifiers";
                    case 42:
                        return "Slovakian identifiers";
                    case 43:
                        return "Austrian identifiers";
                    case 44:
                        return "United Kingdom identifiers";
                    case 45:
                        return "Danish identifiers";
                    case 46:
                        return "Swedish identifiers";
                    case 47:
                        return "Norwegian identifiers";
                    case 48:
                        return "Polish identifiers";
                    case 49:
                        return "German identifiers";
                    case 55:
                        return "Brazilian identifiers";
                    case 61:
                        return "Australian identifiers";
                    case 62:
                        return "Indonesian identifiers";
                    case 64:
                        return "New Zealand identifiers";
                    case 65:
                        return "Singapore identifiers";
                    case 81:
                        return "Japanese identifiers";
                    case 86:
                        return "Chinese identifiers";
                    case 90:
                        return "Turkish identifiers";
                    case 91:
                        return "Indian identifiers";
                    default:
                        return "Reserved!";
                }
            }
            else if (a == 1 && c != 96 && c != 97 && c != 98 && c != 99) // Electricity
            {
                // This electricity table for D applies when A is 1 and C is neither 96–99 nor
                // 93/94, which are handled above. Example: 1.0.1.8.0.255 has D = 8 and gets the
                // first time-integral text.
                switch (d)
                {
                    case 0:
                        return "Billing period average (since last reset)";
                    case 1:
                        return "Cumulative minimum 1";
                    case 2:
                        return "Cumulative maximum 1";
                    case 3:
                        return "Minimum 1";
                    case 4:
                        return "Current average 1. Controlled by measurement period 1. The typical usage is for billing purposes.";
                    case 5:
                        return "Last average 1. The value of the energy accumulated over the last integration period, divided by the length of the integration period.";
                    case 6:
                        return "Maximum 1";
                    case 7:
                        return "Instantaneous value";
                    case 8:
                        return "Time integral 1. For a current billing period (F=255): Time integral of the quantity calculated from the origin (first start of measurement) to the instantaneous time point. For a historical billing period (F=0…99):  Time integral of the quantity calculated from the origin to the end of the billing period given by the billing period code.";
                    case 9:
                        return "Time integral 2. For a current billing period (F=255): Time integral of the quantity calculated from the beginning of the current billing period to the instantane ous time point. For a historical billing period (F=0…99):  Time integral of the quantity calculated over the billing period given by the billing period code.";
                    case 10:
                        return "Time integral 3. Time integral of the positive difference between the quantity and a prescribed threshold value.";
                    case 11:
                        return "Cumulative minimum 2";
                    case 12:
                        return "Cumulative maximum 2";
                    case 13:
                        return "Minimum 2";
                    case 14:
                        return "Current average 2. Controlled by measurement period 2. The typical usage is for billing purposes.";
                    case 15:
                        return "Last average 2. The value of the energy accumulated over the last integration period, divided by the length of the integration period.";
                    case 16:
                        return "Maximum 2";
                    case 21:
                        return "Cumulative minimum 3";
                    case 22:
                        return "Cumulative maximum 3";
                    case 23:
                        return "Minimum 3";
                    case 24:
                        return "Current average 3. Controlled by measurement period 3. The typical usage is for instantaneous values.";
                    case 25:
                        return "Last average 3. The value of the energy accumulated over the last integration period, divided by the length of the integration period.";
                    case 26:
                        return "Maximum 3";
                    case 27:
                        return "Current average 5. The value of the energy accumulated over the last integration period, divided by the length of the integration period, using recording interval 1.";
                    case 28:
                        return "Current average 6. The value of the energy accumulated over the last integration period, divided by the length of the integration period, using recording interval 2.";
                    case 29:
                        return "Time integral 5. Used as a base for load profile recording: Time integral of the quantity calculated from the beginning of the current recording interval to the instantaneous time point for recording period 1.";
                    case 30:
                        return "Time integral 6. Used as a base for load profile recording: Time integral of the quantity calculated from the beginning of the current recording interval to the instantaneous time point for recording period 2.";
                    case 31:
                        return "Under limit threshold";
                    case 32:
                        return "Under limit occurrence counter. Values under a certain threshold (e.g. dips).";
                    case 33:
                        return "Under limit duration. Values under a certain threshold (e.g. dips).";
                    case 34:
                        return "Under limit magnitude. Values under a certain threshold (e.g. dips).";
                    case 35:
                        return "Over limit threshold";
                    case 36:
                        return "Over limit occurrence counter. Values above a certain threshold (e.g. swells).";
                    case 37:
                        return "Over limit duration. Values above a certain threshold (e.g. swells).";
                    case 38:
                        return "Over limit magnitude. Values above a certain threshold (e.g. swells).";
                    case 39:
                        return "Missing threshold";
                    case 40:
                        return "Missing occurrence counter";
                    case 41:
                        return "Missing duration";
                    case 42:
                        return "Missing magnitude";
                    case 55:
                        return "Test average. Controlled by measurement period 4. Is calculated by the metering device.";
                    case 58:
                        return "Time integral 4. (\"Test time integral\") Time integral of the quantity calculated over a time specific to the device or determined by test equipment.";
                    default:
                        // Unlisted values from 128 to 254 are manufacturer codes; 255 and the
                        // remaining gaps are reserved.
                        if (d >= 128 && d <= 254)
                        {
                            return "Manufacturer specific codes";
                        }
                        else
                        {
                            return "Reserved!";
                        }
                }
            }

            // Any other combination, such as A = 0 with C = 1, has no D description and yields an
            // empty string.
            return "";
        }
        
        /// <summary>
        /// Gets E string
        /// </summary>
        /// <param name="a">A</param>
        /// <param name="b">B</param>
        /// <param name="c">C</param>
        /// <param name="d">D</param>
        /// <param name="e">E</param>
        /// <returns>E string</returns>
        private static string EtoString(byte a, byte b, byte c, byte d, byte e)
        {
            // E is described only when A is not 0; A = 0 reaches the final empty string.
            if (a != 0)
            {
                if (a == 1) // Electricity
                {
                    // For these two D values, E is read as a harmonic number when C is a voltage,
                    // current or one of the listed active power codes. Other C values leave the
                    // switch and continue to the checks below.
                    if (d == 7 || d == 24) // D=07: Instantaneous value or D=24: Current average 3. Controlled by measurement period 3. The typical usage is for instantaneous values.
                    {
                        switch (c)
                        {
                            case 12: // Voltage : any phase
                            case 32: // L1 Voltage
                            case 52: // L2 Voltage
                            case 72: // L3 Voltage
                            case 92: // L0 voltage (neutral)
                                // The harmonic mapping is 0 for the total, 1 for the fundamental,
                                // 2 for the 2nd, 3–125 numbered (e = 5 gives "5th harmonic"), and
                                // 126 and 127 for aggregates. For E of 128 and above, B decides
                                // instead: 128–254 gives manufacturer codes, 255 gives reserved,
                                // and anything else gives an empty string.
                                if (e == 0) // Cumulative TOTAL RMS (fundamental + all harmonics, the same as r.m.s. voltage)
                                    return "Total (fundamental + all harmonics)";
                                else if (e == 1) // Fundamental
                                    return "1st harmonic (fundamental)";
                                else if (e == 2) // 2nd harmonic
                                    return "2nd harmonic";
                                else if (e >= 3 && e <= 125) // 3rd to 125th harmonic
                                    return e.ToString() + "th harmonic";
                                else if (e == 126) // All harmonics
                                    return "All harmonics. Calculated as the square root of the sum of the squares of each harmonics.";
                                else if (e == 127) // All harmonics to nominal value ratio
                                    return "All harmonics to nominal value ratio. Calculated as the square root of the sum of the squares of each harmonics, divided by the nominal value of the fundamental quantity. Note: This is not the same as THD.";
                                else if (e >= 64 && e <= 127)
                                    return "Reserved !!!";
                                else if (b >= 128 && b <= 254)
                                    return "Manufacturer specific codes";
                                else if (b == 255)
                                    return "Reserved!";
                                return "";
                            case 11: // Current (any phase)
                            case 31: // L1 Current
                            case 51: // L2 Current
                            case 71: // L3 Current
                            case 91: // L0 current (neutral)
                            case 15: // ΣLI Active power (abs(QI+QIV)+abs(QII+QIII))
                            case 35: // L1 Active power
                            case 55: // L2 Active power
                            case 75: // L3 Active power
                                // Same harmonic mapping as the voltage case, applied to the
                                // currents and to the active power codes 15, 35, 55 and 75.
                                if (e == 0) // Cumulative TOTAL RMS (fundamental + all harmonics, the same as r.m.s. voltage)
                                    return "Total (fundamental + all harmonics)";
                                else if (e == 1) // Fundamental
                                    return "1st harmonic (fundamental)";
                                else if (e == 2) // 2nd harmonic
                                    return "2nd harmonic";
                                else if (e >= 3 && e <= 125) // 3rd to 125th harmonic
                                    return e.ToString() + "th harmonic";
                                else if (e == 126) // All harmonics
                                    return "All harmonics. Calculated as the square root of the sum of the squares of each harmonics.";
                                else if (e == 127) // All harmonics to nominal value ratio
                                    return "All harmonics to nominal value ratio. Calculated as the square root of the sum of the squares of each harmonics, divided by the nominal value of the fundamental quantity. Note: This is not the same as THD.";
                                else if (e >= 64 && e <= 127)
                                    return "Reserved !!!";
                                else if (b >= 128 && b <= 254)
                                    return "Manufacturer specific codes";
                                else if (b == 255)
                                    return "Reserved!";
                                return "";
                        }
                    }

                    // For phase angles, the ones digit of E picks the start quantity and the tens
                    // digit picks the end quantity from the eight-entry list below.
                    if (c == 81 && d == 7) // C=81: angles || D=07: Instantaneous value
                    {
                        // Example: e = 40 gives id = 0 and id2 = 4, producing "Angle from U(L1) to
                        // I(L1)". e = 7 gives id = 7 and id2 = 0, producing "Angle from I(L0) to
                        // U(L1)".
                        int id = e % 10;
                        int id2 = e / 10;

                        // A digit above 7 has no quantity, so e = 88 and every e of 80 or more
                        // return reserved; e = 255 gives id2 = 25.
                        if ((id <= 7) && (id2 <= 7))
                        {
                            string[] abbr = new string[] { "U(L1)", "U(L2)", "U(L3)", "U(L0)", "I(L1)", "I(L2)", "I(L3)", "I(L0)" };

                            // InvariantCulture keeps the formatting independent of the current
                            // thread culture.
                            return string.Format(CultureInfo.InvariantCulture, "Angle from {0} to {1}", abbr[id], abbr[id2]);
                        }

                        return "Reserved!";
                    }
                    else if (c == 83)
                    {
                        return "...";
                    }
                    else if (d == 32) // D=32: Harmonics (n=32 nth harmonic)
                    {
                        switch (c)
                        {
                            case 12: // Voltage : any phase
                            case 32: // L1 Voltage
                            case 52: // L2 Voltage
                            case 72: // L3 Voltage
                                return "...";
                        }
                    }
                }

                // Fallback for every nonzero A not answered above: E is a tariff number. For
                // 1.0.1.8.0.255, E = 0 gives "Total (all tariffs)", and E = 2 would give "Tariff
                // rate 2". For E of 128 and above, B decides: up to 254 gives manufacturer codes
                // and 255 gives reserved.
                if (e == 0)
                    return "Total (all tariffs)";
                else if (e >= 1 && e <= 63)
                    return "Tariff rate " + e.ToString();
                else if (e >= 64 && e <= 127)
                    return "Reserved !!!";
                else if (b <= 254)
                    return "Manufacturer specific codes";
                else
                    return "Reserved!";
            }

            return "";
        }
        
        /// <summary>
        /// Gets F string
        /// </summary>
        /// <param name="f">F</param>
        /// <returns>F string</returns>
        private static string FtoString(byte f)
        {
            // Only F = 255 has a description; every other value yields an empty string.
            if (f == 255)
            {
                // Current billing period (cumulative values only)
                return "Not used";
            }

            return "";
        }
        
        /// <summary>
        /// Gets description of the logical name OBIS
        /// </summary>
        /// <param name="ln">Logical Name</param>
        /// <returns>Description</returns>
        public static string GetLnInfo(byte[] ln)
        {
            // Level 0 produces lines with no indentation.
            return GetLnInfo(ln, 0);
        }

        /// <summary>
        /// Gets description of the logical name OBIS
        /// </summary>
        /// <param name="ln">Logical Name</param>
        /// <param name="level">Level</param>
        /// <returns>Description</returns>
        public static string GetLnInfo(byte[] ln, int level)
        {
            // The indent is level copies of LevelCharacter. A negative level makes the string
            // constructor throw ArgumentOutOfRangeException.
            string tabs = new string(_levelCharacter, level);

            StringBuilder sb = new StringBuilder();

            sb.Append(tabs);
            // ln must be non-null and hold at least six elements; indexes 0–5 are read and extra
            // elements are ignored. Both placeholders use the same argument, giving hex and
            // decimal side by side, for example "A = 0x01 = 1 - Electricity related objects".
            sb.AppendFormat("A = 0x{0:X2} = {0} - ", ln[0]);
            sb.Append(AtoString(ln[0]));
            sb.Append(_newLineString);

            sb.Append(tabs);
            sb.AppendFormat("B = 0x{0:X2} = {0} - ", ln[1]);
            sb.Append(BtoString(ln[1]));
            sb.Append(_newLineString);

            sb.Append(tabs);
            sb.AppendFormat("C = 0x{0:X2} = {0} - ", ln[2]);
            // The lookups for C, D and E receive earlier octets, because C depends on A, D on A
            // and C, and E on A, B, C and D.
            sb.Append(CtoString(ln[0], ln[2]));
            sb.Append(_newLineString);

            sb.Append(tabs);
            sb.AppendFormat("D = 0x{0:X2} = {0} - ", ln[3]);
            sb.Append(DtoString(ln[0], ln[2], ln[3]));
            sb.Append(_newLineString);

            sb.Append(tabs);
            sb.AppendFormat("E = 0x{0:X2} = {0} - ", ln[4]);
            sb.Append(EtoString(ln[0], ln[1], ln[2], ln[3], ln[4]));
            sb.Append(_newLineString);

            sb.Append(tabs);
            sb.AppendFormat("F = 0x{0:X2} = {0} - ", ln[5]);
            sb.Append(FtoString(ln[5]));
            // The line break is appended after F as well, so the result always ends with
            // NewLineString.
            sb.Append(_newLineString);

            // Example: {1, 0, 1, 8, 0, 255} at level 1 gives six tab-indented lines, with D
            // describing the first time integral and E reading "Total (all tariffs)".
            return sb.ToString();
        }
    }
}
