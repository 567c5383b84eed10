/*
 * Turns constraint tokens into items that describe allowed 64-bit integer values. The tokens can
 * be named specials, value@name enum entries, a..b ranges with an optional :suffix, and single
 * constants. The constructor first sets a default item covering the whole long range.
 */
using System;

namespace Add.DevTypeRef.ConstraintParser
{
    public class ConstraintInt64 : Constraint
    {
        internal ConstraintInt64(string s) : base(s)
        {
            DefaultItem = new ConstraintItemInt(long.MinValue, long.MaxValue);
            SetDefaultValueIfNoItems();
        }

        protected override void Parse(string[] ss)
        {
            foreach (var item in ss)
            {
                if (SpecList.ContainsKey(item))
                {
                    Items.Add(new ConstraintItemSpecial(SpecList[item]));
                }
                else
                {
                    if (item.Contains("@"))
                    {
                        var es = item.Split('@');

                        if (es.Length != 2)
                            throw new ConstraintException($"Invalid enum constraint {item}");

                        // Consecutive value@name tokens share one enum item, so 1@On 2@Off gives
                        // one item with two entries. Any other token between them makes the next
                        // pair start a new enum item.
                        if (!(Items.Count > 0 && Items[Items.Count - 1] is ConstraintItemEnum))
                            Items.Add(new ConstraintItemEnum());

                        var constraintItemEnum = Items[Items.Count - 1] as ConstraintItemEnum;
                        if (constraintItemEnum != null)
                            constraintItemEnum.AddEnum(long.Parse(es[0]), es[1]);
                    }
                    else
                    {
                        var isc = item.Split(':');

                        if (isc.Length > 2)
                            throw new ConstraintException($"Invalid string constraint {item}");

                        if (isc[0].Contains(".."))
                        {
                            var sss = isc[0].Split(new[] { ".." }, StringSplitOptions.None);

                            // For 0..100:5 this builds ConstraintItemInt(0, 100, 5, 0), repeating
                            // the range start as the last argument. A third .. part is ignored,
                            // and a missing bound makes long.Parse throw.
                            Items.Add(isc.Length > 1 ?
                                new ConstraintItemInt(long.Parse(sss[0]), long.Parse(sss[1]), uint.Parse(isc[1]), long.Parse(sss[0])) :
                                new ConstraintItemInt(long.Parse(sss[0]), long.Parse(sss[1])));
                        }
                        else
                            Items.Add(new ConstraintItemConst(long.Parse(isc[0])));
                    }
                }
            }
        }
    }
}
