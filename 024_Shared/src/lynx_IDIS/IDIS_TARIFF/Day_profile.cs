using System;
using System.Xml.Serialization;

namespace Add.Tariff
{
    ///<summary>
    ///
    ///DayProfileRecord ::= SEQUENCE
    ///{
    ///dayDd 			OCTET STRING	-- Actual day_id or "today"
    ///daySchedule 	ARRAY of DayProfileAction
    ///}
    ///</summary>
    [Serializable]
    public class Day_profile
    {
        /// <summary>
        /// Week profiles refer to this id through byte fields, so an id above 255 can never be
        /// chosen from a week profile.
        /// </summary>
        [XmlAttribute]
        public int day_id;

        [XmlArray]
        public Day_profile_action[] day_schedule;

        public Day_profile()
        {
        }

        public Day_profile(int id, Day_profile_action[] days)
        {
            day_id = id;
            day_schedule = days;
        }
    }
}
