/*
 * Parses integer constraints, with one class for each integer width and sign and the same grammar
 * for all. Each ';' item is a ConstraintKind keyword, a "value@name" enum entry, a single value,
 * or a "low..high" range with an optional ':' part. Numbers are read with the type's own Parse, so
 * an out-of-range value throws OverflowException, which the base constructor turns into
 * ConstraintException; non-numeric text throws FormatException unchanged. With no items, each
 * constructor adds a range covering the whole type.
 */
using System;
using System.Linq;
using Add.MELTARIX;



namespace Add.DevTypeRef.ConstraintParser
{
    /// <summary>
    /// Constrains byte values from 0 to 255.
    /// </summary>
    public class ConstraintUInt8 : Constraint
    {
        internal ConstraintUInt8(string s)
            : base(s)
        {
            // Covers the whole byte range and is added only when Parse produced no items.
            DefaultItem = new ConstraintItemInt(0M, 255);
            SetDefaultValueIfNoItems();
        }

        protected override void Parse(string[] ss)
        {
            foreach (string item in ss)
            {
                // Keywords are tested first, so a ConstraintKind name is never read as a number or
                // an enum entry.
                if (SpecList.ContainsKey(item))
                {
                    Items.Add(new ConstraintItemSpecial(SpecList[item]));
                    continue;
                }
                // The '@' test comes before the ':' split, so a name may contain ':'. For example,
                // "1@a:b" gives value 1 the name "a:b".
                if (item.Contains("@")) //for enum
                {
                    string[] subItems = item.Split(new char[] { '@' });
                    // Exactly one '@' is allowed, so "1@a@b" throws ConstraintException.
                    if (subItems.Length != 2)
                    {
                        throw new ConstraintException(String.Format("Invalid enum constraint {0}", item));
                    }
                    // Consecutive enum entries share one ConstraintItemEnum: "0@off;1@on" gives
                    // one item with two names, while "0@off;5;1@on" gives two enum items with a
                    // constant between them.
                    if ((Items.Count <= 0) || (Items[Items.Count - 1] is ConstraintItemEnum == false))
                    {
                        Items.Add(new ConstraintItemEnum());
                    }
                    ConstraintItemEnum enumConstraint = Items[Items.Count - 1] as ConstraintItemEnum;
                    if (enumConstraint != null)
                    {
                        enumConstraint.AddEnum(Byte.Parse(subItems[0]), subItems[1]);
                    }
                    continue;
                }
                string[] ss1 = item.Split(new char[] { ':' });
                // More than one ':' is rejected, so "1..9:2:3" throws.
                if (ss1.Length > 2)
                {
                    throw new ConstraintException(String.Format("Invalid string constraint {0}", item));
                }

                //range
                if (ss1[0].Contains("..") == false)
                {
                    // A single value such as "7" must match exactly.
                    Items.Add(new ConstraintItemConst(Byte.Parse(ss1[0])));
                }
                else
                {
                    // Only the first two parts of the split are used. An empty side such as "..5"
                    // gives an empty string, and Byte.Parse throws FormatException.
                    string[] ss2 = ss1[0].Split(new string[] { ".."}, StringSplitOptions.None);

                    // With a ':' part, such as "10..20:5", the item receives 10, 20 and 5, with
                    // the lower bound 10 again as the fourth argument. Without it, the item
                    // receives only 10 and 20.
                    Items.Add(ss1.Length > 1
                                ? new ConstraintItemInt(Byte.Parse(ss2[0]), 
                                                        Byte.Parse(ss2[1]),
                                                        Byte.Parse(ss1[1]),
                                                        Byte.Parse(ss2[0]))
                                : new ConstraintItemInt(Byte.Parse(ss2[0]),Byte.Parse(ss2[1])));

                }
            }

        }

    }

    /// <summary>
    /// Constrains signed bytes from -128 to 127, using the same grammar as ConstraintUInt8.
    /// </summary>
    public class ConstraintInt8 : Constraint
    {
        internal ConstraintInt8(string s)
            : base(s)
        {
            // Covers the whole sbyte range and is added only when Parse produced no items.
            DefaultItem = new ConstraintItemInt(SByte.MinValue, SByte.MaxValue);
            SetDefaultValueIfNoItems();
        }

        protected override void Parse(string[] ss)
        {
            foreach (string item in ss)
            {
                if (SpecList.ContainsKey(item))
                {
                    Items.Add(new ConstraintItemSpecial(SpecList[item]));
                    continue;
                }
                if (item.Contains("@")) //for enum
                {
                    // As in the unsigned case, '@' is tested before ':' and exactly one '@' is
                    // allowed.
                    string[] subItems = item.Split(new char[] { '@' });
                    if (subItems.Length != 2)
                    {
                        throw new ConstraintException(String.Format("Invalid enum constraint {0}", item));
                    }
                    // A new enum item starts only when the previous item is not one, so adjacent
                    // "@" entries are grouped.
                    if ((Items.Count <= 0) || (Items[Items.Count - 1] is ConstraintItemEnum == false))
                    {
                        Items.Add(new ConstraintItemEnum());
                    }
                    ConstraintItemEnum enumConstraint = Items[Items.Count - 1] as ConstraintItemEnum;
                    if (enumConstraint != null)
                    {
                        // Enum values are parsed as sbyte, so "-1@none" is accepted and "200@x"
                        // overflows.
                        enumConstraint.AddEnum(SByte.Parse(subItems[0]), subItems[1]);
                    }
                    continue;
                }
                string[] ss1 = item.Split(new char[] { ':' });
                if (ss1.Length > 2)
                {
                    throw new ConstraintException(String.Format("Invalid string constraint {0}", item));
                }

                //range
                if (ss1[0].Contains("..") == false)
                {
                    Items.Add(new ConstraintItemConst(SByte.Parse(ss1[0])));
                }
                else
                {
                    string[] ss2 = ss1[0].Split(new string[] { ".." }, StringSplitOptions.None);

                    // The bounds are parsed as sbyte, but the ':' part is parsed as byte, so it
                    // must lie in 0..255. For example, "-10..10:2" gives -10, 10, 2 and -10.
                    Items.Add(ss1.Length > 1
                                ? new ConstraintItemInt(SByte.Parse(ss2[0]),
                                                        SByte.Parse(ss2[1]),
                                                        Byte.Parse(ss1[1]),
                                                        SByte.Parse(ss2[0]))
                                : new ConstraintItemInt(SByte.Parse(ss2[0]), SByte.Parse(ss2[1])));

                }
            }

        }

    }

    /// <summary>
    /// Constrains ushort values from 0 to 65535. WildcardConstraintDateAndTime also uses it for its
    /// Y field.
    /// </summary>
    public class ConstraintUInt16 : Constraint
    {

        internal ConstraintUInt16(string s)
            : base(s)
        {
            // Covers the whole ushort range and is added only when Parse produced no items.
            DefaultItem = new ConstraintItemInt(0M, UInt16.MaxValue);
            SetDefaultValueIfNoItems();
        }

        protected override void Parse(string[] ss)
        {
            foreach (string item in ss)
            {
                if (SpecList.ContainsKey(item))
                {
                    Items.Add(new ConstraintItemSpecial(SpecList[item]));
                    continue;
                }
                if (item.Contains("@")) //for enum
                {
                    string[] subItems = item.Split(new char[] { '@' });
                    if (subItems.Length != 2)
                    {
                        throw new ConstraintException(String.Format("Invalid enum constraint {0}", item));
                    }
                    if ((Items.Count <= 0) || (Items[Items.Count - 1] is ConstraintItemEnum == false))
                    {
                        Items.Add(new ConstraintItemEnum());
                    }
                    ConstraintItemEnum enumConstraint = Items[Items.Count - 1] as ConstraintItemEnum;
                    if (enumConstraint != null)
                    {
                        // Enum values above 65535 overflow and reach the caller as
                        // ConstraintException.
                        enumConstraint.AddEnum(UInt16.Parse(subItems[0]), subItems[1]);
                    }
                    continue;
                }
                string[] ss1 = item.Split(new char[] { ':' });
                if (ss1.Length > 2)
                {
                    throw new ConstraintException(String.Format("Invalid string constraint {0}", item));
                }

                //range
                if (ss1[0].Contains("..") == false)
                {
                    // A single value must match exactly; "70000" overflows.
                    Items.Add(new ConstraintItemConst(UInt16.Parse(ss1[0])));
                }
                else
                {
                    string[] ss2 = ss1[0].Split(new string[] { ".." }, StringSplitOptions.None);

                    // The bounds and the ':' part all use UInt16.Parse, so each must lie in
                    // 0..65535.
                    Items.Add(ss1.Length > 1
                                ? new ConstraintItemInt(UInt16.Parse(ss2[0]),
                                                        UInt16.Parse(ss2[1]),
                                                        UInt16.Parse(ss1[1]),
                                                        UInt16.Parse(ss2[0]))
                                : new ConstraintItemInt(UInt16.Parse(ss2[0]), UInt16.Parse(ss2[1])));

                }
            }

        }

    }

    /// <summary>
    /// Constrains short values from -32768 to 32767.
    /// </summary>
    public class ConstraintInt16 : Constraint
    {
        internal ConstraintInt16(string s)
            : base(s)
        {
            // Covers the whole short range and is added only when Parse produced no items.
            DefaultItem = new ConstraintItemInt(Int16.MinValue, Int16.MaxValue);
            SetDefaultValueIfNoItems();
        }

        protected override void Parse(string[] ss)
        {
            foreach (string item in ss)
            {
                if (SpecList.ContainsKey(item))
                {
                    Items.Add(new ConstraintItemSpecial(SpecList[item]));
                    continue;
                }
                if (item.Contains("@")) //for enum
                {
                    string[] subItems = item.Split(new char[] { '@' });
                    if (subItems.Length != 2)
                    {
                        throw new ConstraintException(String.Format("Invalid enum constraint {0}", item));
                    }
                    if ((Items.Count <= 0) || (Items[Items.Count - 1] is ConstraintItemEnum == false))
                    {
                        Items.Add(new ConstraintItemEnum());
                    }
                    ConstraintItemEnum enumConstraint = Items[Items.Count - 1] as ConstraintItemEnum;
                    if (enumConstraint != null)
                    {
                        // Enum values are parsed as short, so negative codes are accepted.
                        enumConstraint.AddEnum(Int16.Parse(subItems[0]), subItems[1]);
                    }
                    continue;
                }
                string[] ss1 = item.Split(new char[] { ':' });
                if (ss1.Length > 2)
                {
                    throw new ConstraintException(String.Format("Invalid string constraint {0}", item));
                }

                //range
                if (ss1[0].Contains("..") == false)
                {
                    Items.Add(new ConstraintItemConst(Int16.Parse(ss1[0])));
                }
                else
                {
                    string[] ss2 = ss1[0].Split(new string[] { ".." }, StringSplitOptions.None);

                    // The bounds are parsed as short, while the ':' part is parsed as UInt16, so
                    // it must be non-negative and at most 65535.
                    Items.Add(ss1.Length > 1
                                ? new ConstraintItemInt(Int16.Parse(ss2[0]),
                                                        Int16.Parse(ss2[1]),
                                                        UInt16.Parse(ss1[1]),
                                                        Int16.Parse(ss2[0]))
                                : new ConstraintItemInt(Int16.Parse(ss2[0]), Int16.Parse(ss2[1])));

                }
            }

        }
    }

    /// <summary>
    /// Constrains uint values. CosemTagToType also maps STRUCTURE and ARRAY to uint, so this class
    /// checks container element counts: "2" requires exactly two elements and "1..10" allows one to
    /// ten.
    /// </summary>
    public class ConstraintUInt32 : Constraint
    {
        internal ConstraintUInt32(string s)
            : base(s)
        {
            // Covers the whole uint range and is added only when Parse produced no items.
            DefaultItem = new ConstraintItemInt(0M, UInt32.MaxValue);
            SetDefaultValueIfNoItems();
        }

        protected override void Parse(string[] ss)
        {
            foreach (string item in ss)
            {
                if (SpecList.ContainsKey(item))
                {
                    Items.Add(new ConstraintItemSpecial(SpecList[item]));
                    continue;
                }
                if (item.Contains("@")) //for enum
                {
                    string[] subItems = item.Split(new char[] { '@' });
                    if (subItems.Length != 2)
                    {
                        throw new ConstraintException(String.Format("Invalid enum constraint {0}", item));
                    }
                    if ((Items.Count <= 0) || (Items[Items.Count - 1] is ConstraintItemEnum == false))
                    {
                        Items.Add(new ConstraintItemEnum());
                    }
                    ConstraintItemEnum enumConstraint = Items[Items.Count - 1] as ConstraintItemEnum;
                    if (enumConstraint != null)
                    {
                        // Enum values are parsed as uint; a negative number overflows.
                        enumConstraint.AddEnum(UInt32.Parse(subItems[0]), subItems[1]);
                    }
                    continue;
                }
                string[] ss1 = item.Split(new char[] { ':' });
                if (ss1.Length > 2)
                {
                    throw new ConstraintException(String.Format("Invalid string constraint {0}", item));
                }

                //range
                if (ss1[0].Contains("..") == false)
                {
                    Items.Add(new ConstraintItemConst(UInt32.Parse(ss1[0])));
                }
                else
                {
                    string[] ss2 = ss1[0].Split(new string[] { ".." }, StringSplitOptions.None);

                    // The bounds and the ':' part all use UInt32.Parse.
                    Items.Add(ss1.Length > 1
                                ? new ConstraintItemInt(UInt32.Parse(ss2[0]),
                                                        UInt32.Parse(ss2[1]),
                                                        UInt32.Parse(ss1[1]),
                                                        UInt32.Parse(ss2[0]))
                                : new ConstraintItemInt(UInt32.Parse(ss2[0]), UInt32.Parse(ss2[1])));

                }
            }

        }

    }

    /// <summary>
    /// Constrains int values.
    /// </summary>
    public class ConstraintInt32 : Constraint
    {
        internal ConstraintInt32(string s)
            : base(s)
        {
            // Covers the whole int range and is added only when Parse produced no items.
            DefaultItem = new ConstraintItemInt(Int32.MinValue, Int32.MaxValue);
            SetDefaultValueIfNoItems();
        }

        protected override void Parse(string[] ss)
        {
            foreach (string item in ss)
            {
                if (SpecList.ContainsKey(item))
                {
                    Items.Add(new ConstraintItemSpecial(SpecList[item]));
                    continue;
                }
                if (item.Contains("@")) //for enum
                {
                    string[] subItems = item.Split(new char[] { '@' });
                    if (subItems.Length != 2)
                    {
                        throw new ConstraintException(String.Format("Invalid enum constraint {0}", item));
                    }
                    if ((Items.Count <= 0) || (Items[Items.Count - 1] is ConstraintItemEnum == false))
                    {
                        Items.Add(new ConstraintItemEnum());
                    }
                    ConstraintItemEnum enumConstraint = Items[Items.Count - 1] as ConstraintItemEnum;
                    if (enumConstraint != null)
                    {
                        // Enum values are parsed as int, so negative codes are accepted.
                        enumConstraint.AddEnum(Int32.Parse(subItems[0]), subItems[1]);
                    }
                    continue;
                }
                string[] ss1 = item.Split(new char[] { ':' });
                if (ss1.Length > 2)
                {
                    throw new ConstraintException(String.Format("Invalid string constraint {0}", item));
                }

                //range
                if (ss1[0].Contains("..") == false)
                {
                    Items.Add(new ConstraintItemConst(Int32.Parse(ss1[0])));
                }
                else
                {
                    string[] ss2 = ss1[0].Split(new string[] { ".." }, StringSplitOptions.None);

                    // The bounds are parsed as int, while the ':' part is parsed as UInt32, so it
                    // must lie in 0..4294967295.
                    Items.Add(ss1.Length > 1
                                ? new ConstraintItemInt(Int32.Parse(ss2[0]),
                                                        Int32.Parse(ss2[1]),
                                                        UInt32.Parse(ss1[1]),
                                                        Int32.Parse(ss2[0]))
                                : new ConstraintItemInt(Int32.Parse(ss2[0]), Int32.Parse(ss2[1])));

                }
            }

        }
    }

    /// <summary>
    /// Constrains ulong values.
    /// </summary>
    public class ConstraintUInt64 : Constraint
    {
        internal ConstraintUInt64(string s)
            : base(s)
        {
            // Covers the whole ulong range and is added only when Parse produced no items.
            DefaultItem = new ConstraintItemInt(0M, UInt64.MaxValue);
            SetDefaultValueIfNoItems();
        }

        protected override void Parse(string[] ss)
        {
            foreach (string item in ss)
            {
                if (SpecList.ContainsKey(item))
                {
                    Items.Add(new ConstraintItemSpecial(SpecList[item]));
                    continue;
                }
                if (item.Contains("@")) //for enum
                {
                    string[] subItems = item.Split(new char[] { '@' });
                    if (subItems.Length != 2)
                    {
                        throw new ConstraintException(String.Format("Invalid enum constraint {0}", item));
                    }
                    if ((Items.Count <= 0) || (Items[Items.Count - 1] is ConstraintItemEnum == false))
                    {
                        Items.Add(new ConstraintItemEnum());
                    }
                    ConstraintItemEnum enumConstraint = Items[Items.Count - 1] as ConstraintItemEnum;
                    if (enumConstraint != null)
                    {
                        // Enum values are parsed as ulong.
                        enumConstraint.AddEnum(UInt64.Parse(subItems[0]), subItems[1]);
                    }
                    continue;
                }
                string[] ss1 = item.Split(new char[] { ':' });
                if (ss1.Length > 2)
                {
                    throw new ConstraintException(String.Format("Invalid string constraint {0}", item));
                }

                //range
                if (ss1[0].Contains("..") == false)
                {
                    Items.Add(new ConstraintItemConst(UInt64.Parse(ss1[0])));
                }
                else
                {
                    string[] ss2 = ss1[0].Split(new string[] { ".." }, StringSplitOptions.None);

                    // The bounds use UInt64.Parse, but the ':' part uses UInt32.Parse, so it is
                    // limited to 0..4294967295.
                    Items.Add(ss1.Length > 1
                                ? new ConstraintItemInt(UInt64.Parse(ss2[0]),
                                                        UInt64.Parse(ss2[1]),
                                                        UInt32.Parse(ss1[1]),
                                                        UInt64.Parse(ss2[0]))
                                : new ConstraintItemInt(UInt64.Parse(ss2[0]), UInt64.Parse(ss2[1])));

                }
            }

        }
    }
}
