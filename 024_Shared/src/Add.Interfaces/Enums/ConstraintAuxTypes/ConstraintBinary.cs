/*
 * Parses byte-array constraints that have no NAME or TOKEN prefix. Each ';' item is a
 * ConstraintKind keyword, a comma-separated list of decimal bytes that must match exactly, or a
 * pattern of '*' and '?' with an optional ':max' length.
 */
using System;
using System.Linq;
using Add.MELTARIX;

namespace Add.DevTypeRef.ConstraintParser
{
    public class ConstraintBinary : Constraint
    {
        internal ConstraintBinary(string s)
        : base(s)
        {
            // Used when the text yields no items.
            DefaultItem = new ConstraintItemBinary("*");
            SetDefaultValueIfNoItems();
        }

        protected override void Parse(string[] ss)
        {
            foreach (string item in ss)
            {
                if (SpecList.ContainsKey(item))
                {
                    Items.Add(new ConstraintItemSpecial(SpecList[item]));
                }
                else
                {
                    string[] subItems = item.Split(new char[] { ':' });
                    if (subItems.Length > 2)
                    {
                        throw new ConstraintException(String.Format("Invalid string constraint {0}", item));
                    }
                    // An empty pattern means any bytes, so ":16" allows any content of at most 16
                    // bytes.
                    if (subItems[0] == String.Empty) subItems[0] = "*";
                    if (subItems[0].IndexOfAny(new char[] { '*', '?' }) < 0)
                    {
                        // For example, "1,2,255" gives the exact value {1,2,255}; "256" overflows,
                        // and the base constructor reports that as ConstraintException.
                        string[] ss1 = subItems[0].Split(new char[] { ',' });
                        byte[] b= new byte[ss1.Length];
                        for (int i = 0; i < ss1.Length; i++)
                        {
                            b[i] = Byte.Parse(ss1[i]);
                        }
                        Items.Add(new ConstraintItemConst(b));
                    }
                    else
                    {
                        // Each '?' adds one to the minimum length, so "??*" gives 2. Each pattern
                        // item overwrites MinLength and MaxLength, so the last pattern item sets
                        // them. A pattern of only '?' such as "???" also fixes MaxLength at 3.
                        MinLength = subItems[0].Count(c => c == '?');
                        if (subItems.Length == 2)
                        {
                            MaxLength = Int32.Parse(subItems[1]);
                        }
                        else if (subItems[0].Count(c => c != '?') == 0)
                        {
                            MaxLength = MinLength;
                        }

                        Items.Add(subItems.Length > 1
                                    ? new ConstraintItemBinary(subItems[0], MaxLength)
                                    : new ConstraintItemBinary(subItems[0]));

                    }
                }
            }

        }

    }
}
