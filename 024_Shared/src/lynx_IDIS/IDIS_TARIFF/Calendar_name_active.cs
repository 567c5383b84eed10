/*
 * Wraps a string so XML serialization writes it as a Value attribute. Implicit conversions go both
 * ways, and converting a null wrapper back to string throws NullReferenceException.
 */
using System.Xml.Serialization;

namespace Add.Tariff
{
    public class Calendar_name_active
    {
        [XmlAttribute]
        public string Value;

        public Calendar_name_active()
        {
        }

        public Calendar_name_active(string s)
        {
            Value = s;
        }

        public static implicit operator string(Calendar_name_active c)
        {
            return c.Value;
        }

        public static implicit operator Calendar_name_active(string s)
        {
            return new Calendar_name_active(s);
        }
    }
}
