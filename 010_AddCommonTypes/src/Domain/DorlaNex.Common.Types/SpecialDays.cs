/*
 * Collects SpecialDay entries in insertion order, duplicates allowed; Days hands out the
 * underlying list for reading.
 */
using System.Collections.Generic;

namespace DorlaNex.Common.Types
{
    public class SpecialDays
    {
        private readonly List<SpecialDay> _days = new List<SpecialDay>();

        public IEnumerable<SpecialDay> Days
        {
            get { return _days; }
        }

        public void Add(SpecialDay specialDay)
        {
            _days.Add(specialDay);
        }
    }
}
