/*
 * Holds the special-day entries as one XML array, so the whole table serializes as a single list
 * element.
 */
using System;
using System.Xml.Serialization;

namespace Add.Tariff
{
    [Serializable]
    public class Special_days_table
    {
        ///<summary>
        ///SpecialDaysTable ::= SEQUENCE OF SpecDayEntry
        ///</summary>
        [XmlArray] 
        public Spec_day_entry[] entries;

        public Special_days_table()
        {
        }
    }
}
