/*
 * One timed action in a day profile: a start time, a six-byte script logical name and a script
 * selector. For XML the TimeSpan and the byte array are ignored, and two integer properties stand
 * in for them, converting on every get and set.
 */
using System;
using System.Xml.Serialization;

namespace Add.Tariff
{
    ///<summary>
    ///DayProfileAction ::= SEQUENCE
    ///{
    ///scriptTime		Time,
    ///scriptLogicalName OCTET STRING,	-- Logical name of the script(invoke type 0x60)
    ///scriptSelector 	Unsigned16		-- Selector to use when calling script_execute
    /// or script_execute_with_parameters
    ///} 
    ///</summary>
    [Serializable]
    public class Day_profile_action
    {
        [XmlAttribute]
        public int number;

        [XmlAttribute] 
        public int day_id;

        [XmlIgnore]
        public TimeSpan start_time;

        [XmlAttribute] 
        public long start_time_sec
        {
            // Only whole seconds survive. For example, 08:30:15.7 is written as 8*3600 + 30*60 +
            // 15 = 30615 and reads back as 08:30:15.
            get { return start_time.Ticks/TimeSpan.TicksPerSecond; }
            set { start_time = TimeSpan.FromTicks(value*TimeSpan.TicksPerSecond); }
        }

        [XmlIgnore] 
        public byte[] script_logical_name;

        [XmlAttribute]
        public long script_ln
        {
            get
            {
                // Reads the six bytes big-endian as a 48-bit number. For example, bytes
                // 0,0,10,0,0,255 give 10*16777216 + 255 = 167772415. A null or shorter array
                // throws.
                return script_logical_name[5] + (Int64) script_logical_name[4]*256 +
                       (Int64) script_logical_name[3]*65536 + (Int64) script_logical_name[2]*16777216 +
                       (Int64) script_logical_name[1]*4294967296 + (Int64) script_logical_name[0]*1099511627776;
            }

            set
            {
                // The array is created only when none exists yet. Otherwise the existing array,
                // which may be the one passed to the constructor, is overwritten in place.
                if (script_logical_name == null) script_logical_name = new byte[6];
                script_logical_name[0] = (byte) ((value >> 40) & 0xFF);
                script_logical_name[1] = (byte) ((value >> 32) & 0xFF);
                script_logical_name[2] = (byte) ((value >> 24) & 0xFF);
                script_logical_name[3] = (byte) ((value >> 16) & 0xFF);
                script_logical_name[4] = (byte) ((value >> 8) & 0xFF);
                script_logical_name[5] = (byte) (value & 0xFF);
            }
        }

        [XmlAttribute] 
        public UInt16 script_selector;

        public Day_profile_action()
        {

        }

        public Day_profile_action(TimeSpan start, byte[] script, UInt16 selector)
        {
            start_time = start;
            script_logical_name = script;
            script_selector = selector;
        }
    }
}
