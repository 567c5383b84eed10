/*
 * Order address units for display, either by name or by type id then name, ascending or
 * descending; the None order makes all units equal. Names are split into a text prefix and a
 * trailing number, so numbered names sort by number value rather than character by character.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Windows.Forms;

namespace Add.GeoInfo
{
    [Serializable]
    public class UnitSorter : System.Collections.Generic.IComparer<IAddressUnit>
    {
        public SortType SortAs;
        public SortOrder Sorting;

        /// <summary>
        /// Holds one split name: the prefix, the trailing number and whether that number parsed.
        /// </summary>
        private class StrInt
        {
            private int _integer = 0;
            public int ParsedInteger
            {
                get { return _integer; }
                set { _integer = value; }
            }

            private string _string;
            public string ObtainedString 
            {
                get { return _string; }
                set { _string = value; } 
            }

            private bool _status;
            public bool ParseResult
            {
                get { return _status; }
                set { _status = value; }
            }
            public override bool Equals(object obj)
            {
                StrInt x = obj as StrInt;
                if (x == null)
                    return false;
                if ((ParsedInteger.Equals(x.ParsedInteger)) && (ObtainedString.Equals(x.ObtainedString)))
                    if (ParseResult.Equals(x.ParseResult))
                        return true;
                return false;
            }
            public override int GetHashCode()
            {
                return (_integer.GetHashCode() ^ _status.GetHashCode() ^ _string.GetHashCode());
            }
        }

        public UnitSorter(SortType sortAs, SortOrder sorting)
        {
            SortAs = sortAs;
            Sorting = sorting;
        }
           
       private static StrInt ExtractStrIntRL(string str)
        {
            StrInt ret = new StrInt();
            int i;
            // Walks back over trailing digits; i ends on the last non-digit, or at -1 when the
            // whole string is digits.
            for (i = str.Length - 1; i >= 0; i--)
            {
                if (!(char.IsDigit(str, i)))
                    break;
            }
            int parsedInt;
            // TryParse fails on an empty tail or on one too large for int, leaving 0, and the
            // whole string then becomes the prefix. "Street12" gives "Street" and 12, "House"
            // gives "House", 0 and false, and "12" gives an empty prefix and 12.
            ret.ParseResult = int.TryParse(str.Remove(0, i + 1), out parsedInt);
            ret.ObtainedString = (ret.ParseResult) ? str.Remove(i + 1) : str;
            ret.ParsedInteger = parsedInt;
            return ret;
        }

        private static int CompareStrings(string str1, string str2)
        {
            StrInt left = ExtractStrIntRL(str1);
            StrInt right = ExtractStrIntRL(str2);
            int ret;
            // The prefix is compared with string.CompareTo, which follows the current culture.
            // Ties fall to the number, then to false before true, then to the shorter length, so
            // "A2" comes before "A10" and "A2" before "A02".
            ret = left.ObtainedString.CompareTo(right.ObtainedString);
            if (ret != 0) return ret;
            ret = left.ParsedInteger.CompareTo(right.ParsedInteger);
            if (ret != 0) return ret;
            ret = left.ParseResult.CompareTo(right.ParseResult);
            if (ret != 0) return ret;
            return str1.Length.CompareTo(str2.Length);
        }

        public int Compare(IAddressUnit x, IAddressUnit y)
        {
            if (this.Sorting == SortOrder.None) return 0; // no sort
            int result = 0;
            switch (this.SortAs)
            {
                case SortType.Date:
                    result = 0;
                    // Date and Hint sorting throw for every pair, so a sorter built with them can
                    // only be used when Sorting is None.
                    throw (new Exception("Doesn't work yet. Reserved for later version"));
                case SortType.Hint:
                    result = 0;
                    throw (new Exception("Doesn't work yet. Reserved for later version"));
                case SortType.Name:
                    result = CompareStrings(x.Name, y.Name);
                    break;
                case SortType.Type:
                    // Type order is the difference of the type ids, so only its sign matters;
                    // equal types fall back to the name comparison.
                    result = x.UnitType.ID - y.UnitType.ID;
                    if (result == 0) result = CompareStrings(x.Name, y.Name);  //if type is equal then compare name
                    break;
            }
            return (this.Sorting == SortOrder.Ascending ? result : -result);

        }
    }
}
