/*
 * Parses date-and-time constraints written per field; Create picks this class when the text
 * contains '('. An item such as "Y(2020..2030)M(1,6)" is cut at each ')', and the commas in each
 * piece become ';' so that the field text can go to a numeric constraint: Y to ConstraintUInt16,
 * and M, D, W, h, m and s to ConstraintUInt8. The seven field constraints go together into one
 * ConstraintItemWildcardDateTime. Field letters are compared case-sensitively, so "M(" and "m("
 * are different fields.
 */
using System;
using System.Linq;

namespace Add.DevTypeRef.ConstraintParser
{
    public class WildcardConstraintDateAndTime : Constraint
    {
        internal WildcardConstraintDateAndTime(string s)
            : base(s)
        {
            // Used when the text yields no items.
            DefaultItem = new ConstraintItemWildcardDateTime();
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
                    // A field that is not mentioned keeps a constraint built from empty text,
                    // which holds only its full-range default: 0..65535 for Y and 0..255 for the
                    // others.
                    ConstraintUInt16 YConstraint=new ConstraintUInt16(String.Empty);
                    ConstraintUInt8  MConstraint=new ConstraintUInt8(String.Empty);
                    ConstraintUInt8  DConstraint=new ConstraintUInt8(String.Empty);
                    ConstraintUInt8  WConstraint=new ConstraintUInt8(String.Empty);
                    
                    ConstraintUInt8  hConstraint=new ConstraintUInt8(String.Empty);
                    ConstraintUInt8  mConstraint=new ConstraintUInt8(String.Empty);
                    ConstraintUInt8  sConstraint=new ConstraintUInt8(String.Empty);
           

                    // Commas stand in for ';' inside a field, because the base constructor has
                    // already split the whole text on ';'. Trace: the piece "M(1,6" becomes
                    // "M(1;6", then "1;6", which gives two exact values.
                    foreach (string subItem in item.Split(new char[] { ')' }, StringSplitOptions.RemoveEmptyEntries).Select(field1 => field1.Replace(',', ';')))
                    {
                        if (subItem.StartsWith("Y("))
                        {
                            // Substring(2) drops the letter and the '('. A field given twice keeps
                            // the later one, and a piece with any other prefix is ignored. Errors
                            // in a field come from the nested constructor, where overflow is
                            // already ConstraintException.
                            YConstraint= new ConstraintUInt16(subItem.Substring(2));
                        }
                        if (subItem.StartsWith("M("))
                        {
                            MConstraint= new ConstraintUInt8(subItem.Substring(2));
                        }
                        if (subItem.StartsWith("D("))
                        {
                            DConstraint= new ConstraintUInt8(subItem.Substring(2));
                        }
                        if (subItem.StartsWith("W("))
                        {
                            WConstraint= new ConstraintUInt8(subItem.Substring(2));
                        }
                        if (subItem.StartsWith("h("))
                        {
                            hConstraint= new ConstraintUInt8(subItem.Substring(2));
                        }
                        if (subItem.StartsWith("m("))
                        {
                            mConstraint= new ConstraintUInt8(subItem.Substring(2));
                        }
                        if (subItem.StartsWith("s("))
                        {
                            sConstraint = new ConstraintUInt8(subItem.Substring(2));
                        }
                    }

                    Items.Add(new ConstraintItemWildcardDateTime(YConstraint,
                                                                 MConstraint,
                                                                 DConstraint,
                                                                 WConstraint,
                                                                 hConstraint,
                                                                 mConstraint,
                                                                 sConstraint));

                }
            }
            
        }
    }
}
