/*
 * Implements the value checks of a constraint. Each item subclass is built from parsed settings
 * through its internal constructor, and Check(object) decides whether a candidate value is
 * accepted. Constants compare by equality, numbers by range plus a step grid, enumerations by key
 * lookup, and text or byte sequences by a wildcard mask where * matches any run and ? matches one
 * element. Dates are checked either by bounds plus a granularity or field by field against
 * separate sub-constraints. Masks go through the shared NormalizeMask before being split into
 * parallel value and flag arrays, which a recursive matcher walks. ToString on each item renders
 * its settings back as text, and the enum item is filled by AddEnum after construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Add.DevTypeRef.ConstraintParser
{
  /// <summary>
  /// Base of every constraint item. Subclasses decide acceptance in Check and may use NormalizeMask
  /// to simplify a wildcard mask before parsing it.
  /// </summary>
  public abstract class ConstraintItem
  {
    /// <summary>
    /// Kind of each mask element. Value is 0, so a freshly allocated flag array marks every
    /// position as a literal until PrepareMask sets a wildcard.
    /// </summary>
    protected enum ConstraintItemFlag
    {
      Value = 0,
      Asterisk = 1,
      Question = 2,
    };

    public abstract bool Check(object o);

    /// <summary>
    /// Moves each ? in front of an adjacent * and merges runs of *, which leaves the set of
    /// matching values unchanged; for example a*?*b becomes a?**b and then a?*b. The loops are
    /// needed because one Replace pass does not catch overlaps, so *** needs two passes to become a
    /// single *. After this, the matcher branches only once per star, and a trailing star is always
    /// a single element.
    /// </summary>
    protected string NormalizeMask(string mask)
    {
      while (mask.Contains("*?")) mask = mask.Replace("*?", "?*");
      while (mask.Contains("**")) mask = mask.Replace("**", "*");
      return mask;
    }
  }

  public class ConstraintItemConst : ConstraintItem
  {
    private readonly object _value;

    internal ConstraintItemConst(object value)
    {
      _value = value;
    }

    /// <summary>
    /// Arrays have no value equality, so byte arrays are compared element by element. Any other
    /// candidate must implement IComparable and equal _value by its own CompareTo, so a
    /// non-comparable candidate, including null, is rejected.
    /// </summary>
    public override bool Check(object o)
    {
      byte[] array = _value as byte[];
      if (array != null && o is byte[]) return array.SequenceEqual((byte[])o);
      IComparable comp = o as IComparable;
      if (comp == null) return false;
      return comp.CompareTo(_value) == 0;
    }

    public object Value { get { return _value; } }

    /// <summary>
    /// Byte arrays print as decimal values joined by commas, e.g. {1, 2, 255} gives 1,2,255, the
    /// same form the binary mask uses.
    /// </summary>
    public override string ToString()
    {
      byte[] array = _value as byte[];
      if (array != null)
      {
        var sb = new StringBuilder();
        foreach (var b in array)
        {
          sb.Append(b);
          sb.Append(',');
        }
        return sb.ToString().TrimEnd(',');
      }
      return _value.ToString();
    }
  }

  /// <summary>
  /// Marks a value whose source is named by Kind instead of a fixed set. Check accepts every value,
  /// so this item never rejects anything.
  /// </summary>
  public class ConstraintItemSpecial : ConstraintItem
  {
    public enum ConstraintKind
    {
      COSEM_OBJECT,
      SCRIPT_ID,
      COSEM_OBJECT_VALUE,
      RANDOM,
      INCREMENT,
      RANDOM_INCREMENT,
      COSEM_OBJECT_OR_NULL,

    };

    public ConstraintKind _kind;

    internal ConstraintItemSpecial(ConstraintKind kind)
    {
      _kind = kind;
    }

    public override bool Check(object o)
    {
      return true;
    }

    public ConstraintKind Kind { get { return _kind; } }

    public override string ToString()
    {
      return _kind.ToString();
    }
  }

  /// <summary>
  /// Numeric range with a step. A value passes when it lies within [MinValue, MaxValue] and its
  /// distance from PrecisionStart is a whole multiple of Precision.
  /// </summary>
  public class ConstraintItemInt : ConstraintItem
  {
    /// <summary>
    /// The default step is 1 anchored at 0, which admits only whole numbers: 1.5 % 1 is 0.5, so 1.5
    /// fails.
    /// </summary>
    internal ConstraintItemInt(decimal minValue, decimal maxValue) : this(minValue, maxValue, 1u, 0.0m) { }

    /// <summary>
    /// Throws ConstraintException when minValue exceeds maxValue or precision is zero.
    /// PrecisionStart is not checked against the bounds.
    /// </summary>
    internal ConstraintItemInt(decimal minValue, decimal maxValue, uint precision, decimal precisionStart)
    {
      if (minValue > maxValue) throw new ConstraintException("Invalid bounds");
      if (precision < 1) throw new ConstraintException("Invalid precision");
      MinValue = minValue;
      MaxValue = maxValue;
      Precision = precision;
      PrecisionStart = precisionStart;
    }

    public override bool Check(object o)
    {
      // Convert.ToDecimal throws for a value it cannot convert, so Check does not simply return
      // false for such input.
      decimal val = Convert.ToDecimal(o);
      return Check(val);
    }

    public bool Check(decimal val)
    {
      if (val < MinValue) return false;
      if (val > MaxValue) return false;
      // The grid extends both ways from PrecisionStart, so the distance is always taken as a
      // positive amount. With bounds 0..100, precision 5 and start 2: 12 gives (12-2)%5=0 and
      // passes, 13 fails, and 0 gives (2-0)%5=2 and fails.
      return (val < PrecisionStart)
        ? ((PrecisionStart - val) % Precision == 0)
        : ((val - PrecisionStart) % Precision == 0);
    }

    public decimal MinValue { get; private set; }
    public decimal MaxValue { get; private set; }
    public uint Precision { get; private set; }
    public decimal PrecisionStart { get; private set; }

    public override string ToString()
    {
      // Prints min..max:precision, e.g. 0..100:5; PrecisionStart is left out of the text.
      return string.Format("{0}..{1}:{2}", MinValue, MaxValue, Precision);
    }
  }

  /// <summary>
  /// Set of allowed numeric values, each with a display name. A value passes only when it is one of
  /// the keys.
  /// </summary>
  public class ConstraintItemEnum : ConstraintItem
  {
    readonly Dictionary<decimal, string> _values = new Dictionary<decimal, string>();

    internal ConstraintItemEnum()
    {
    }

    /// <summary>
    /// Dictionary.Add throws ArgumentException for a value already present, so each value can have
    /// only one name.
    /// </summary>
    public void AddEnum(decimal value, string name)
    {
      _values.Add(value, name);
    }

    public override bool Check(object o)
    {
      decimal val = Convert.ToDecimal(o);
      return Check(val);
    }

    public bool Check(decimal val)
    {
      return _values.ContainsKey(val);
    }

    public decimal[] GetValues()
    {
      var array = new decimal[_values.Count];
      _values.Keys.CopyTo(array, 0);
      return array;
    }

    /// <summary>
    /// Keys and Values of a Dictionary enumerate in the same order, so index i here matches index i
    /// of GetValues.
    /// </summary>
    public string[] GetNames()
    {
      var array = new string[_values.Count];
      _values.Values.CopyTo(array, 0);
      return array;
    }

    /// <summary>
    /// Throws KeyNotFoundException for a value that was never added, so call Check first.
    /// </summary>
    public string GetName(decimal value)
    {
      return _values[value];
    }

    /// <summary>
    /// Entries are joined as value@name and separated by semicolons, e.g. 1@On;2@Off.
    /// </summary>
    public override string ToString()
    {
      var sb = new StringBuilder();
      foreach (var item in _values)
      {
        if (sb.Length != 0) sb.Append(';');
        sb.Append(item.Key);
        sb.Append('@');
        sb.Append(item.Value);
      }
      return sb.ToString();
    }
  }

  /// <summary>
  /// Text matched against a mask, with an optional maximum length. In the mask, * stands for any
  /// run of characters, possibly empty, ? stands for exactly one character, and any other character
  /// stands for itself.
  /// </summary>
  public class ConstraintItemString : ConstraintItem
  {
    /// <summary>
    /// _maskValue and _maskFlag are parallel arrays of equal length; the flag decides how the
    /// character at the same index is used.
    /// </summary>
    char[] _maskValue;
    ConstraintItemFlag[] _maskFlag;

    internal ConstraintItemString(string mask) : this(mask, int.MaxValue) { }

    internal ConstraintItemString(string mask, int maxLength)
    {
      MaxLength = maxLength;
      PrepareMask(mask);
    }

    private void PrepareMask(string mask)
    {
      // A null or empty mask yields empty arrays, and CheckMask then accepts only the empty
      // string.
      if (string.IsNullOrEmpty(mask))
      {
        _maskValue = new char[0];
        _maskFlag = new ConstraintItemFlag[0];
        return;
      }
      mask = NormalizeMask(mask);
      _maskValue = mask.ToCharArray();
      _maskFlag = new ConstraintItemFlag[_maskValue.Length];
      for (int i = 0; i < _maskValue.Length; i++)
      {
        switch (_maskValue[i])
        {
          case '*': _maskFlag[i] = ConstraintItemFlag.Asterisk; break;
          case '?': _maskFlag[i] = ConstraintItemFlag.Question; break;
          // Literal characters keep the default Value flag from the zero-initialized array.
          default: continue;
        }
      }
    }

    public override bool Check(object o)
    {
      // Byte sequences are decoded as ASCII before matching; other values go through
      // Convert.ToString.
      IEnumerable<byte> array = o as IEnumerable<byte>;
      if (array != null) return Check(Encoding.ASCII.GetString(array.ToArray()));
      return Check(Convert.ToString(o));
    }

    public bool Check(string val)
    {
      // The length limit is tested before the mask, so an over-long value fails even if the mask
      // would match it.
      if (val.Length > MaxLength) return false;
      return CheckMask(val.ToCharArray(), 0, 0);
    }

    public int MaxLength { get; private set; }

    /// <summary>
    /// Rebuilds the mask text from the normalized arrays, so it can differ from the text passed in;
    /// for example a**? reads back as a?*.
    /// </summary>
    public string Mask
    {
      get
      {
        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < _maskFlag.Length; i++)
        {
          switch (_maskFlag[i])
          {
            case ConstraintItemFlag.Asterisk:
              sb.Append('*');
              break;
            case ConstraintItemFlag.Question:
              sb.Append('?');
              break;
            default:
              sb.Append(_maskValue[i]);
              break;
          }
        }
        return sb.ToString();
      }
    }

    public override string ToString()
    {
      return string.Format("{0}:{1}", Mask, MaxLength);
    }

    /// <summary>
    /// Recursive matcher: idxM walks the mask and idxV walks the value. At a star it tries every
    /// remaining start position for the rest of the mask, backtracking on failure. Example, mask
    /// a*c against abc: a matches, the star first tries c at b, which fails, then at c, which
    /// matches; both indexes reach the end and the result is true.
    /// </summary>
    private bool CheckMask(char[] value, int idxM, int idxV)
    {
      // Once the mask is used up, the value must be used up as well, so an empty mask matches only
      // an empty value.
      if (idxM >= _maskFlag.Length) return idxV == value.Length;
      do
      {
        switch (_maskFlag[idxM])
        {
          case ConstraintItemFlag.Asterisk:
            idxM++;
            // A star at the end of the mask absorbs whatever is left of the value.
            if (idxM >= _maskFlag.Length) return true;
            while (idxV < value.Length)
            {
              if (CheckMask(value, idxM, idxV)) return true;
              idxV++;
            }
            return false;
          case ConstraintItemFlag.Question:
            idxM++;
            idxV++;
            break;
          default:
            if (idxV >= value.Length || value[idxV] != _maskValue[idxM]) return false;
            idxM++;
            idxV++;
            break;
        }
      } while (idxM < _maskFlag.Length && idxV < value.Length);
      // The loop stops when either side runs out. Success needs the value fully consumed and the
      // mask either consumed or left with a single trailing star. So mask a* matches a, but mask
      // a?c does not match ab.
      return (
        (idxM == _maskFlag.Length ||
        (idxM == _maskFlag.Length - 1 && _maskFlag[idxM] == ConstraintItemFlag.Asterisk)) &&
        idxV == value.Length);
    }
  }

  /// <summary>
  /// Byte-sequence counterpart of the string item. The mask is a comma-separated list of decimal
  /// byte values, * and ?, and matching follows the same rules applied to bytes.
  /// </summary>
  public class ConstraintItemBinary : ConstraintItem
  {
    byte[] _maskValue;
    ConstraintItemFlag[] _maskFlag;

    internal ConstraintItemBinary(string mask) : this(mask, int.MaxValue) { }

    internal ConstraintItemBinary(string mask, int maxLength)
    {
      MaxLength = maxLength;
      PrepareMask(mask);
    }

    private void PrepareMask(string mask)
    {
      if (string.IsNullOrEmpty(mask))
      {
        _maskValue = new byte[0];
        _maskFlag = new ConstraintItemFlag[0];
        return;
      }
      mask = NormalizeMask(mask);
      // Surrounding each wildcard with commas lets it split off as its own token even when written
      // next to a number. For example, 1,*,?3 becomes the tokens 1, *, ?, 3 once empty entries are
      // dropped.
      mask = mask.Replace("*", ",*,").Replace("?", ",?,");
      var arrayMask = mask.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
      _maskValue = new byte[arrayMask.Length];
      _maskFlag = new ConstraintItemFlag[_maskValue.Length];
      for (int i = 0; i < arrayMask.Length; i++)
      {
        switch (arrayMask[i])
        {
          case "*":
            _maskFlag[i] = ConstraintItemFlag.Asterisk;
            break;
          case "?":
            _maskFlag[i] = ConstraintItemFlag.Question;
            break;
          default:
            _maskFlag[i] = ConstraintItemFlag.Value;
            // Every other token must parse as a byte from 0 to 255; byte.Parse throws on anything
            // else, such as 256 or a letter.
            _maskValue[i] = byte.Parse(arrayMask[i]);
            break;
        }
      }
    }

    public override bool Check(object o)
    {
      // The value must be an IEnumerable<byte>; for any other type the cast throws
      // InvalidCastException.
      return Check(((IEnumerable<byte>)o).ToArray());
    }

    public bool Check(byte[] val)
    {
      if (val.Length > MaxLength) return false;
      return CheckMask(val, 0, 0);
    }

    public int MaxLength { get; private set; }

    /// <summary>
    /// Renders the tokens comma-separated, e.g. 1,?,*, which the constructor can parse again.
    /// </summary>
    public string Mask
    {
      get
      {
        var sb = new StringBuilder();
        for (int i = 0; i < _maskFlag.Length; i++)
        {
          switch (_maskFlag[i])
          {
            case ConstraintItemFlag.Asterisk:
              sb.Append('*');
              sb.Append(',');
              break;
            case ConstraintItemFlag.Question:
              sb.Append('?');
              sb.Append(',');
              break;
            default:
              sb.Append(_maskValue[i]);
              sb.Append(',');
              break;
          }
        }
        return sb.ToString().TrimEnd(',');
      }
    }

    public override string ToString()
    {
      return string.Format("{0}:{1}", Mask, MaxLength);
    }


    /// <summary>
    /// Same backtracking walk as the string matcher, comparing bytes instead of characters.
    /// </summary>
    private bool CheckMask(byte[] value, int idxM, int idxV)
    {
      if (idxM >= _maskFlag.Length) return idxV == value.Length;
      do
      {
        switch (_maskFlag[idxM])
        {
          case ConstraintItemFlag.Asterisk:
            idxM++;
            if (idxM >= _maskFlag.Length) return true;
            while (idxV < value.Length)
            {
              if (CheckMask(value, idxM, idxV)) return true;
              idxV++;
            }
            return false;
          case ConstraintItemFlag.Question:
            idxM++;
            idxV++;
            break;
          default:
            if (idxV >= value.Length || value[idxV] != _maskValue[idxM]) return false;
            idxM++;
            idxV++;
            break;
        }
      } while (idxM < _maskFlag.Length && idxV < value.Length);
      return (
        (idxM == _maskFlag.Length ||
        (idxM == _maskFlag.Length - 1 && _maskFlag[idxM] == ConstraintItemFlag.Asterisk)) &&
        idxV == value.Length);
    }
  }

  /// <summary>
  /// Date range with a granularity. The bounds may be relative to the current time and are resolved
  /// on every Check.
  /// </summary>
  public class ConstraintItemDateTime : ConstraintItem
  {
    /// <summary>
    /// The default precision is one second, which every whole-second value meets.
    /// </summary>
    internal ConstraintItemDateTime(DateAndTime minValue, DateAndTime maxValue)
      : this(minValue, maxValue, new DateAndTime(0, 0, 0, 0, 0, 1, DateAndTime.DTKind.Absolute))
    { }

    internal ConstraintItemDateTime(DateAndTime minValue, DateAndTime maxValue, DateAndTime precision)
    {
      MinValue = minValue;
      MaxValue = maxValue;
      Precision = precision;
    }

    public override bool Check(object o)
    {
      return Check((DateAndTime)o);
    }

    public bool Check(DateAndTime val)
    {
      // Values of the Easter kinds pass without any bound or precision test.
      if (val.Kind == DateAndTime.DTKind.CatholicEaster ||
        val.Kind == DateAndTime.DTKind.OrthodoxEaster) return true;
      // Relative bounds are turned into absolute ones against DateTime.Now at each call, so the
      // accepted window moves with the clock. The candidate itself is compared as given, field by
      // field, through CompareTo.
      DateAndTime minValue = MinValue.ToAbsolute();
      DateAndTime maxValue = MaxValue.ToAbsolute();

      if (val.CompareTo(minValue) < 0) return false;
      if (val.CompareTo(maxValue) > 0) return false;
      // The first nonzero field of Precision, from seconds upwards, sets the granularity, and
      // every smaller field must be zero. With a 15-minute precision, 10:30:00 passes while
      // 10:30:05 and 10:20:00 fail. Month and year precision therefore accept only values whose
      // Day is 0.
      if (Precision.Second != 0)
        return ((val.Second % Precision.Second) == 0);
      if (Precision.Minute != 0)
        return ((val.Minute % Precision.Minute) == 0 && val.Second == 0);
      if (Precision.Hour != 0)
        return ((val.Hour % Precision.Hour) == 0 && val.Second == 0 && val.Minute == 0);
      if (Precision.Day != 0)
        return (((val.Day % Precision.Day) == 0) && val.Second == 0 && val.Minute == 0 && val.Hour == 0);
      if (Precision.Month != 0)
        return ((val.Month % Precision.Month) == 0 && val.Second == 0 && val.Minute == 0 && val.Hour == 0 && val.Day == 0);
      if (Precision.Year != 0)
        return (val.Year % Precision.Year == 0 && val.Second == 0 && val.Minute == 0 && val.Hour == 0 && val.Day == 0 && val.Month == 0);

      // A precision of all zeros imposes no granularity.
      return true;
    }

    public DateAndTime MinValue { get; private set; }
    public DateAndTime MaxValue { get; private set; }
    public DateAndTime Precision { get; private set; }

    public override string ToString()
    {
      return string.Format("{0}..{1}:{2}", MinValue, MaxValue, Precision);
    }
  }

  /// <summary>
  /// Date and time checked field by field, each field against its own numeric sub-constraint.
  /// </summary>
  public class ConstraintItemWildcardDateTime : ConstraintItem
  {
    /// <summary>
    /// Builds every sub-constraint from an empty string.
    /// </summary>
    public ConstraintItemWildcardDateTime()
      : this(
       new ConstraintUInt16(string.Empty),
       new ConstraintUInt8(string.Empty),
       new ConstraintUInt8(string.Empty),
       new ConstraintUInt8(string.Empty),
       new ConstraintUInt8(string.Empty),
       new ConstraintUInt8(string.Empty),
       new ConstraintUInt8(string.Empty))
    {
    }

    public ConstraintItemWildcardDateTime(
      ConstraintUInt16 yearConstraint,
      ConstraintUInt8 monthConstraint,
      ConstraintUInt8 dayConstraint,
      ConstraintUInt8 weekDayConstraint,
      ConstraintUInt8 hourConstraint,
      ConstraintUInt8 minuteConstraint,
      ConstraintUInt8 secondConstraint)
    {
      YearConstraint = yearConstraint;
      MonthConstraint = monthConstraint;
      DayConstraint = dayConstraint;
      WeekDayConstraint = weekDayConstraint;
      HourConstraint = hourConstraint;
      MinuteConstraint = minuteConstraint;
      SecondConstraint = secondConstraint;
    }

    public ConstraintUInt16 YearConstraint { get; private set; }
    public ConstraintUInt8 MonthConstraint { get; private set; }
    public ConstraintUInt8 DayConstraint { get; private set; }
    public ConstraintUInt8 WeekDayConstraint { get; private set; }
    public ConstraintUInt8 HourConstraint { get; private set; }
    public ConstraintUInt8 MinuteConstraint { get; private set; }
    public ConstraintUInt8 SecondConstraint { get; private set; }

    public override bool Check(object o)
    {
      return Check((DateAndTime)o);
    }

    public bool Check(DateAndTime val)
    {
      // Easter values are tested only against the month constraint, using the markers 225 and 226
      // that WildcardsConstraintToLongString names as the Easter kinds. A constraint allows an
      // Easter date by admitting that marker.
      switch (val.Kind)
      {
        case DateAndTime.DTKind.CatholicEaster:
          return MonthConstraint.Check((object)(byte)0xe1);//225
        case DateAndTime.DTKind.OrthodoxEaster:
          return MonthConstraint.Check((object)(byte)0xe2);//226
        default:
          // CheckDate and CheckTime pick the fields to test: date only, time only, or all seven
          // fields when both flags or neither are set.
          if (val.CheckDate && !val.CheckTime)
          {
            return (
              YearConstraint.Check((object)val.Year) &&
              MonthConstraint.Check((object)val.Month) &&
              DayConstraint.Check((object)val.Day) &&
              WeekDayConstraint.Check((object)val.WeekDay));
          }
          else if (!val.CheckDate && val.CheckTime)
          {
            return (
              HourConstraint.Check((object)val.Hour) &&
              MinuteConstraint.Check((object)val.Minute) &&
              SecondConstraint.Check((object)val.Second));
          }
          else
          {
            return (
              YearConstraint.Check((object)val.Year) &&
              MonthConstraint.Check((object)val.Month) &&
              DayConstraint.Check((object)val.Day) &&
              WeekDayConstraint.Check((object)val.WeekDay) &&
              HourConstraint.Check((object)val.Hour) &&
              MinuteConstraint.Check((object)val.Minute) &&
              SecondConstraint.Check((object)val.Second));

          }
      }
    }

    public override string ToString()
    {
      // Prints each sub-constraint in a lettered group, from Y for year to s for second.
      // WildcardsConstraintToLongString can turn the numeric markers in such text into words.
      return string.Format("Y({0})M({1})D({2})W({3})h({4})m({5})s({6})",
        YearConstraint,
        MonthConstraint,
        DayConstraint,
        WeekDayConstraint,
        HourConstraint,
        MinuteConstraint,
        SecondConstraint);
    }
  }
}
