/*
 * A special-day entry pairing an unsigned 16-bit index with a date and a day id. XML reaches the
 * index through the int property number and the date through the string special_date_s, each
 * converting on access.
 */
using System;
using System.Xml.Serialization;

namespace Add.Tariff
{
    ///<summary>
    ///SpecDayEntry::= SEQUENCE
    ///{
    ///index 				Unsigned16,
    ///specialDayDate 		DateTime,
    ///-- This element must be dateTimeNow, dateTimeNoTime and dateTime8bytes
    ///dayId 				Unsigned8
    ///}
    ///</summary>
    [Serializable]
    public class Spec_day_entry
    {
        [XmlIgnore]
        public UInt16 index;

        [XmlAttribute]
        public int number
        {
            get { return index; }
            // Negative values lose their sign, so -5 is stored as 5. Values above 65535 wrap under
            // the default unchecked cast, so 70000 becomes 4464. int.MinValue makes Math.Abs throw
            // OverflowException.
            set { index = (UInt16) Math.Abs(value); }
        }

        [XmlIgnore] 
        public DateTime specialday_date;

        [XmlAttribute]
        public string special_date_s
        {
            get { return specialday_date.ToString("s"); }
            set
            {
                // Same fallback as in Season: text that cannot be parsed leaves the fixed
                // year-2000 date instead of failing deserialization.
                try
                {
                    specialday_date = DateTime.Parse(value);
                }
                catch
                {
                    specialday_date = new DateTime(2000, 1, 1, 0, 0, 0);
                }
            }
        }
        
        [XmlAttribute] 
        public byte day_id;

        public Spec_day_entry()
        {
        }

        public Spec_day_entry(UInt16 index, DateTime date, byte id)
        {
            this.index = index;
            specialday_date = date;
            day_id = id;
        }
    }
}
