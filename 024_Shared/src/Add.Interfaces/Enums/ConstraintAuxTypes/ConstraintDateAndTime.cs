/*
 * Parses date-and-time constraints without per-field syntax. Each ';' item is a ConstraintKind
 * keyword, a single DateAndTime text for an exact match, or a range "from..to" with an optional
 * ':' part that gives a third DateAndTime. With no items, the default range spans "00000000" to
 * "99991231235959".
 */
using System;
using System.Linq;
using Add.MELTARIX;

namespace Add.DevTypeRef.ConstraintParser
{
    public class ConstraintDateAndTime : Constraint
    {
        internal ConstraintDateAndTime(string s)
        : base(s)
        {
            DefaultItem = new ConstraintItemDateTime(new DateAndTime("00000000"), new DateAndTime("99991231235959"));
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
                    // More than one ':' in an item throws ConstraintException.
                    string[] subItems = item.Split(new char[] { ':' });
                    if (subItems.Length > 2)
                    {
                        throw new ConstraintException(String.Format("Invalid date&time constraint {0}", item));
                    }

                    if (subItems[0].Contains("..") == false)
                    {
                        Items.Add(new ConstraintItemConst(new DateAndTime(subItems[0])));
                    }
                    else
                    {
                        // Only the first two parts are used, so "a..b..c" is read as a..b.
                        string[] ss1 = subItems[0].Split(new string[] { ".." }, StringSplitOptions.None);

                        Items.Add(subItems.Length > 1
                                    ? new ConstraintItemDateTime(new DateAndTime(ss1[0]),
                                                                                    new DateAndTime(ss1[1]),
                                                                                    new DateAndTime(subItems[1]))
                                    : new ConstraintItemDateTime(new DateAndTime(ss1[0]),
                                                                 new DateAndTime(ss1[1])));
                    }
                }
            }
            
        }
    }
}
