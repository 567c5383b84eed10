/*
 * Wraps a DateTime so XML serialization writes it as a Value attribute. The implicit conversions
 * let it stand in for a DateTime both ways, and converting a null wrapper back throws
 * NullReferenceException.
 */
using System;
using System.Xml.Serialization;

namespace Add.Tariff
{
    public class Activate_passive_calendar_time
    {
        [XmlAttribute]
        public DateTime Value;

        public Activate_passive_calendar_time()
        {
        }

        public Activate_passive_calendar_time(DateTime s)
        {
            Value = s;
        }

        public static implicit operator DateTime(Activate_passive_calendar_time c)
        {
            return c.Value;
        }

        public static implicit operator Activate_passive_calendar_time(DateTime s)
        {
            return new Activate_passive_calendar_time(s);
        }
    }
}
