/*
 * Parses string constraints. Each ';' item is a ConstraintKind keyword, a literal string for an
 * exact match, or a pattern of '*' and '?' with an optional ':max' length. Create also uses it for
 * byte arrays whose constraint starts with NAME or TOKEN.
 */
using System;
using System.Linq;
using Add.MELTARIX;

namespace Add.DevTypeRef.ConstraintParser
{
    public class ConstraintString : Constraint
    {
        internal ConstraintString(string s)
        : base(s)
        {
            // Used when the text yields no items, so any string passes.
            DefaultItem = new ConstraintItemString("*");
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
                    // An empty pattern before ':' means any text, so ":10" allows up to 10
                    // characters.
                    if (subItems[0] == String.Empty) subItems[0] = "*";
                    if (subItems[0].IndexOfAny(new char[] { '*', '?' }) < 0)
                    {
                        Items.Add(new ConstraintItemConst(subItems[0]));
                    }
                    else
                    {
                        // Example: "AB??:10" sets MinLength to 2 and MaxLength to 10 and passes 10
                        // to the item, while "??" alone sets both to 2. A later pattern item
                        // overwrites these bounds.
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
                                    ? new ConstraintItemString(subItems[0], Int32.Parse(subItems[1]))
                                    : new ConstraintItemString(subItems[0]));

                    }
                }
            }
            
        }
    
    }
}
