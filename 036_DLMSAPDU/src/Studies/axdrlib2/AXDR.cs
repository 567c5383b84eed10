/*
 * Reads and writes values on one shared stream in a compact binary form, where each decode method
 * consumes exactly the bytes its encode counterpart wrote. encodeObject and decodeObject dispatch
 * on a value's type code to the integer, boolean, enum, bit string, octet string and string
 * coders. Classes and structs go field by field through ASNAttribute settings (Optional, Default,
 * Size), arrays go as an element count plus their elements, and Choice values go as a tag byte
 * plus their value. A size of 0 means variable length, so a length prefix is written before the
 * content and read back first.
 */
using System;
using System.IO;
using System.Collections;
using System.Reflection;
using System.Diagnostics;
using System.Text;

namespace AXDR2
{
public class Encoder
{
public Stream Str;

public Encoder(Stream str) { Str = str; }

private byte ReadByte()
{
int res = Str.ReadByte();
if(res == -1) throw new EndOfStreamException();
return (byte)res;
}

private int decodeLength()
{
// A length is the variable-length integer form, so it can exceed int or come out negative when
// eight bytes fill the sign bit; both are rejected here.
long len = decodeInt(0);
if(len < 0 || len > int.MaxValue) throw new InvalidDataException("Invalid length " + len);
return (int)len;
}

private void CheckAvailable(long count)
{
// Only seekable streams can be checked ahead; otherwise a short stream surfaces later in the read.
if(Str.CanSeek && count > Str.Length - Str.Position) throw new EndOfStreamException();
}

/// <summary>
/// Returns the minimum whole bytes for the value's magnitude bits: 127 has 7 bits and needs 1 byte,
/// 300 has 9 bits and needs 2.
/// </summary>
public static int CalcLen(long val)
{
int res = 0;
// Zero and negative values count one extra bit, so 0 gives 1 byte and -1 gives 2 bits and still 1
// byte.
if(val > 0) ; else { val = -val; res++; }
while(val != 0) {
val >>= 1;
res++;
}
return (res + 7 & -8) >> 3;
}

/// <summary>
/// Decoded integers arrive as Int64 and are narrowed by an explicit cast to the field's type; enums
/// are parsed from the value's text.
/// </summary>
internal static object ConvertTo(Type t, object val)
{
Type vt = val.GetType();
if(t == vt)
return val;
if(t.IsEnum)
return Enum.Parse(t, val.ToString());
if(vt == typeof(Int64)) {
if(t == typeof(byte)) return (byte)(Int64)val;
if(t == typeof(sbyte)) return (sbyte)(Int64)val;
if(t == typeof(Int16)) return (Int16)(Int64)val;
if(t == typeof(UInt16)) return (UInt16)(Int64)val;
if(t == typeof(Int32)) return (Int32)(Int64)val;
if(t == typeof(UInt32)) return (UInt32)(Int64)val;
if(t == typeof(Int64)) return (Int64)val;
if(t == typeof(UInt64)) return (UInt64)(Int64)val;
if(t == typeof(char)) return (char)(Int64)val;
}
throw new ArgumentException("Unknown type " + t.Name);
}

public static string Hex(byte[] buf)
{
// Produces text such as "{0A 1B }", with a space after every byte.
StringBuilder res = new StringBuilder("{", buf.Length*4 + 2);
for(int i = 0; i < buf.Length; i++) {
res.Append(buf[i].ToString("X2"));
res.Append(" ");
}
res.Append("}");
return res.ToString();
}

[Conditional("DEBUG_MESSAGES")]
void DebugPrnSl(string msg) { Debug.Write(msg); }

/// <summary>
/// Called only when DEBUG_MESSAGES is defined; a negative indent unindents before writing, a
/// positive one indents after.
/// </summary>
[Conditional("DEBUG_MESSAGES")]
void DebugPrnLn(string msg, int indent) {
if(indent < 0)
Debug.Unindent();
if(msg != "")
Debug.WriteLine(msg);
if(indent > 0)
Debug.Indent();
}

[Conditional("DEBUG_MESSAGES")]
void DebugPrnLn(string msg) {
Debug.WriteLine(msg);
}

// INTEGERS
public void encodeInt(long val, int size)
{
int len = CalcLen(val);
// With size 0, values from 0 to 127 are written as a single bare byte. Other values get a count
// byte with the high bit set: 300 becomes 0x82 0x01 0x2C.
if(size == 0) { size = len;
if(val > 127 || val < 0) Str.WriteByte((byte)(size | 0x80));
} else if(size < len)
throw new ArgumentOutOfRangeException("<< Int " + val + "size=" + size);
// Writes the low size bytes big-endian, so a fixed size larger than needed pads with leading
// bytes.
for(int i = size-1; i >= 0; i--) Str.WriteByte((byte)(val >> (i << 3)));
}

public long decodeInt(int size)
{
if(size == 0) {
size = ReadByte();
// A clear high bit means the first byte is the value itself; otherwise its low 7 bits give the
// byte count.
if((size & 0x80) == 0) return size;
size &= 0x7F;
}
// Bytes are combined big-endian with no sign extension, so 0x81 0xFF reads back as 255.
long res = ReadByte();
for(int i = size-2; i >= 0; i--) {
res <<= 8;
res |= ReadByte();
}
return res;
}

// BOOLEAN
public void encodeBool(bool val)
{
Str.WriteByte(val ? (byte)1 : (byte)0);
}

public bool decodeBool()
{
bool res = ReadByte() == 0 ? false : true;
return res;
}

// ENUMERATED
public void encodeEnum(byte val)
{
Str.WriteByte(val);
}

public byte decodeEnum()
{
byte res = ReadByte();
return res;
}

// BIT STRING
public void encodeBitString(BitArray val, int size)
{
if(size == 0) encodeInt(size = val.Count, 0); else
if(size < val.Count) throw new ArgumentOutOfRangeException("BitString");
// Rounds up to whole bytes: 10 bits give 2 bytes. BitArray.CopyTo places bit 0 in the lowest bit
// of the first byte.
byte[] buf = new byte[(size + 7 & -8) >> 3];
val.CopyTo(buf, 0);
Str.Write(buf, 0, buf.Length);
}

public BitArray decodeBitString(int size)
{
if(size == 0) size = decodeLength();
int count = (int)(((long)size + 7) >> 3);
CheckAvailable(count);
byte[] buf = new byte[count];
Str.Read(buf, 0, buf.Length);
// The result holds count*8 bits, so its length is rounded up to a multiple of eight.
return new BitArray(buf);
}

// OCTET STRING
public void encodeOctetString(byte[] val, int size)
{
if(size == 0) encodeInt(size = val.Length, 0); else
if(size != val.Length) throw new ArgumentOutOfRangeException("<< OctetString " + Hex(val));
Str.Write(val, 0, val.Length);
}

public byte[] decodeOctetString(int size)
{
if(size == 0) size = decodeLength();
CheckAvailable(size);
byte[] buf = new byte[size];
Str.Read(buf, 0, buf.Length);
return buf;
}

public void encodeString(string val)
{
// Non-ASCII characters are replaced by the ASCII encoder, so they do not survive a round trip.
encodeOctetString(System.Text.Encoding.ASCII.GetBytes(val), 0);
}

public string decodeString()
{
string res = System.Text.Encoding.ASCII.GetString(decodeOctetString(0));
return res;
}

// NULL
public void encodeNullTag(byte tag)
{
Str.WriteByte(tag);
}

public byte decodeNullTag()
{
byte tag = ReadByte();
return tag;
}

// SIMPLE TYPES
public void encodeObject(object val)
{
encodeObject(val, 0);
}

public void encodeObject(object val, int size)
{
Type type = val.GetType();
switch(Type.GetTypeCode(type)) {
case TypeCode.Boolean:
encodeBool((bool)val);
break;
case TypeCode.String:
encodeString((string)val);
break;
// DBNull writes no bytes; the decoder returns DBNull.Value without reading.
case TypeCode.DBNull: break;
case TypeCode.Char:
case TypeCode.SByte:
case TypeCode.Byte:
case TypeCode.Int16:
case TypeCode.UInt16:
case TypeCode.Int32:
case TypeCode.UInt32:
case TypeCode.Int64:
case TypeCode.UInt64:
// Enums are written as a single byte, so their values must fit in 0 to 255.
if(type.IsEnum) encodeEnum(System.Convert.ToByte(val)); else
encodeInt(System.Convert.ToInt64(val), size);
break;
case TypeCode.Object:
// Only types whose direct base class is Choice take this branch.
if(type.BaseType == typeof(Choice))
encodeChoice((Choice)val);
else if(type == typeof(BitArray))
encodeBitString((BitArray)val, size);
else if(type.IsArray && type.GetElementType() == typeof(byte))
encodeOctetString((byte[])val, size);
else if(type.IsArray)
encodeSequenceOf((Array)val, size, 0);
else if(type.IsClass || type.IsValueType && !type.IsPrimitive)
encodeSequence(val);
break;
default:
throw new ArgumentException("AXDR.encodeObject: Unsupported type " + type.Name);
}
}

public object decodeObject(int size, Type t)
{
switch(Type.GetTypeCode(t)) {
case TypeCode.Boolean:
return decodeBool();
case TypeCode.String:
return decodeString();
case TypeCode.DBNull:
return DBNull.Value;
case TypeCode.Char:
case TypeCode.SByte:
case TypeCode.Byte:
case TypeCode.Int16:
case TypeCode.UInt16:
case TypeCode.Int32:
case TypeCode.UInt32:
case TypeCode.Int64:
case TypeCode.UInt64:
if(t.IsEnum)
return Enum.Parse(t, decodeEnum().ToString());
return decodeInt(size);
case TypeCode.Object:
if(t.BaseType == typeof(Choice))
return decodeChoice(t);
if(t == typeof(BitArray))
return decodeBitString(size);
if(t.IsArray && t.GetElementType() == typeof(byte))
return decodeOctetString(size);
if(t.IsArray)
return decodeSequenceOf(t, size, 0);
if(t.IsClass || t.IsValueType && !t.IsPrimitive)
return decodeSequence(t);
break;
}
throw new ArgumentException("AXDR.encodeObject: Unsupported type");
}

// SEQUENCE
public void encodeSequence(object val)
{
Type type = val.GetType();
FieldInfo[] field = type.GetFields();
for(int i = 0; i < field.Length; i++) {
ASNAttribute asn = ASNAttribute.GetASN(field[i]);
object val1 = field[i].GetValue(val);
// A value equal to its Default is treated as absent, so it is not written.
if(asn.Default != null && val1.Equals(asn.Default)) val1 = null;
// Optional and defaulted fields are preceded by a presence boolean; a required field that is null
// throws instead.
if(asn.Optional || asn.Default != null) encodeBool(val1 != null); else
if(val1 == null) {
throw new NullReferenceException("Field " + type.FullName + "." + field[i].Name + " not assigned");
}
if(val1 != null) encodeObject(val1, asn.Size);
}
}

public object decodeSequence(Type t)
{
// Needs a parameterless constructor. Fields are read in the same GetFields order that
// encodeSequence wrote them.
object val = Activator.CreateInstance(t);
FieldInfo[] field = t.GetFields();
for(int i = 0; i < field.Length; i++) {
ASNAttribute asn = ASNAttribute.GetASN(field[i]);
bool pres = true;
if(asn.Optional || asn.Default != null) pres = decodeBool();
object val1 = pres? decodeObject(asn.Size, field[i].FieldType): null;
// An absent defaulted field takes its Default; an absent optional field keeps the constructor's
// value.
if(asn.Default != null && !pres) val1 = asn.Default;
if(val1 != null) field[i].SetValue(val, ConvertTo(field[i].FieldType, val1));
}
return val;
}

// SEQUENCE OF
public void encodeSequenceOf(Array val, int size, int elementSize)
{
// With size 0 the element count is written first; a fixed size only has to be at least the array
// length.
if(size == 0) encodeInt(size = val.Length, 0); else
if(size < val.Length) throw new ArgumentOutOfRangeException("<< SequenceOf " + val.GetType().Name);
for(int i = 0; i < val.Length; i++) encodeObject(val.GetValue(i), elementSize);
}

public Array decodeSequenceOf(Type t, int size, int elementSize)
{
if(size == 0) size = decodeLength();
ArrayList items = new ArrayList();
for(int i = 0; i < size; i++) {
items.Add(decodeObject(elementSize, t.GetElementType()));
}
// Items are collected first and then narrowed with ConvertTo, because integers decode as Int64
// whatever the element type.
Array buf = Array.CreateInstance(t.GetElementType(), items.Count);
for(int i = 0; i < buf.Length; i++) {
buf.SetValue(ConvertTo(t.GetElementType(), items[i]), i);
}
return buf;
}

// CHOICE
public void encodeChoice(Choice val)
{
ASNAttribute asn = ASNAttribute.FindPropertiesASN(val);
// The tag is written as one byte, so tags above 255 are truncated.
Str.WriteByte((byte)val.Tag);
encodeObject(val.Value, asn.Size);
}

public object decodeChoice(Type t)
{
int tag = ReadByte();
// The tag selects the alternative's attribute, which supplies the type and size to decode.
ASNAttribute asn = ASNAttribute.FindPropertiesASN(t, tag);
object val = decodeObject(asn.Size, asn.Type);
Choice sq = (Choice)Activator.CreateInstance(t);
sq.SetValue(val, tag);
return sq;
}

}
}
