using System;
using System.Xml.Serialization;

namespace Add.Tariff
{
    ///<summary>
    ///
    ///WeekProfileRecord ::= SEQUENCE
    ///{
    ///
    ///-- weekProfileRecordNumber is equal to index
    ///weekProfileRecordNumber 	Unsigned16,
    ///name 				OCTET STRING,
    ///monday 				Unsigned8,
    ///tuesday 			Unsigned8,
    ///wednesday 			Unsigned8,
    ///thursday 			Unsigned,
    ///friday 				Unsigned8,
    ///saturday 			Unsigned8,
    ///sunday 				Unsigned8
    ///}
    ///</summary>
    [Serializable]
    public class Week_profile
    {
        [XmlAttribute]
        public int number;

        [XmlAttribute] 
        public string week_profile_name;

        /// <summary>
        /// Each weekday byte holds the day_id of a Day_profile. Being a byte, it limits ids to the
        /// range 0–255.
        /// </summary>
        [XmlAttribute] 
        public byte monday;

        [XmlAttribute] 
        public byte tuesday;

        [XmlAttribute]
        public byte wednesday;

        [XmlAttribute]
        public byte thursday;

        [XmlAttribute] 
        public byte friday;

        [XmlAttribute] 
        public byte saturday; 

        [XmlAttribute]  
        public byte sunday;

        public Week_profile()
        {
        }

        /// <summary>
        /// The constructor does not set number, so it stays 0 until it is assigned.
        /// </summary>
        public Week_profile(string name, byte mon, byte tue, byte wed, byte thu, byte fri,
            byte sat, byte sun)
        {
            week_profile_name = name;
            monday = mon;
            tuesday = tue;
            wednesday = wed;
            thursday = thu;
            friday = fri;
            saturday = sat;
            sunday = sun;
        }
    }
}
