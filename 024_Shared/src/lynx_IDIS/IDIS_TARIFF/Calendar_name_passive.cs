/*
 * Same wrapper shape as the active name: the string is kept in Value as an XML attribute, with
 * implicit conversions both ways, and a null wrapper throws when converted.
 */
using System.Xml.Serialization;

namespace Add.Tariff
{
    public class Calendar_name_passive
    {
        [XmlAttribute]
        public string Value;

        public Calendar_name_passive()
        {
        }

        public Calendar_name_passive(string s)
        {
            Value = s;
        }

        public static implicit operator string(Calendar_name_passive c)
        {
            return c.Value;
        }

        public static implicit operator Calendar_name_passive(string s)
        {
            return new Calendar_name_passive(s);
        }
    }
}
