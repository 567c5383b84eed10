/*
 * A season profile entry whose start is kept as a DateTime but is read and written in XML through
 * the string property season_start_s. The getter uses the sortable "s" pattern
 * yyyy-MM-ddTHH:mm:ss.
 */
using System;
using System.Xml.Serialization;

namespace Add.Tariff
{
    ///<summary>
    ///SeasonProfileRecord ::= SEQUENCE
    ///{
    ///	seasonProfileRecordNumber 	Unsigned16,
    ///	name 						OCTET STRING,
    ///-- This element must be dateTimeNow, dateTimeNoTime and dateTime8bytes
    /// seasonStart						DateTime,
    /// weekName						OCTET STRING
    ///}
    ///</summary>
    [Serializable]
    public class Season
    {
        [XmlAttribute]
        public int number;

        [XmlAttribute]
        public string season_profile_name;

        [XmlIgnore]
        public DateTime season_start;

        [XmlAttribute]
        public string season_start_s
        {
            get { return season_start.ToString("s"); }
            set
            {
                // DateTime.Parse follows the current culture. Any text it rejects, null included,
                // is not reported: the start silently takes the fixed year-2000 value set in the
                // catch, and deserialization carries on.
                try
                {
                    season_start = DateTime.Parse(value);
                }
                catch
                {
                    season_start = new DateTime(2000, 1, 1, 0, 0, 0);
                }
            }
        }

        [XmlAttribute]
        public string week_name;

        public Season()
        {
        }

        public Season(string name, DateTime start, string week)
        {
            season_profile_name = name;
            season_start = start;
            week_name = week;
        }
    }
}
