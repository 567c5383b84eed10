using System;
using System.Xml.Serialization;

namespace Add.Tariff
{
    [Serializable]
    public class Activity_calendar
    {
        ///<summary>
        ///CalendarName ::= OCTET STRING
        ///SeasonProfile ::= SEQUENCE OF SeasonProfileRecord
        ///
        ///WeekProfileTable ::= SEQUENCE OF WeekProfileRecord
        ///
        ///DayProfileTable ::= SEQUENCE OF DayProfileRecord
        ///-- The indices in the two above structures are important.
        ///-- These indices should be 1 or higher and will then be
        ///-- "pointers" (Day_id) in the other structures
        ///
        ///CalendarProfile ::= SEQUENCE
        ///{
        ///	calendarName 				CalendarName,
        ///	seasonProfile 				SeasonProfile,
        ///	weekProfileTable 			WeekProfileTable,
        ///	dayProfileTable 			DayProfileTable
        ///}
        ///</summary>
        [XmlIgnore] 
        public string calendar_name_active;

        /// <summary>
        /// The active set is marked XmlIgnore. Only the passive calendar and its activation time go
        /// through XML, so after deserialization the active fields keep their defaults.
        /// </summary>
        [XmlIgnore] 
        public Season[] season_profile_active;

        [XmlIgnore] 
        public Week_profile[] week_profile_table_active;

        [XmlIgnore] 
        public Day_profile[] day_profile_table_active;

        [XmlAttribute] 
        public string calendar_name_passive;

        [XmlArray] 
        public Season[] season_profile_passive;

        [XmlArray] 
        public Week_profile[] week_profile_table_passive;

        [XmlArray] 
        public Day_profile[] day_profile_table_passive;

        /// <summary>
        /// This is serialized as an xsd:dateTime attribute, and the Activate_passive_calendar_time
        /// wrapper is not used here.
        /// </summary>
        [XmlAttribute] 
        public DateTime activate_passive_calendar_time;

        public Activity_calendar()
        {
        }
    }
}
