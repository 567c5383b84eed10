/*
 * Enum with two values that selects Iec21 wrapping: Auto or Disabled.
 */
namespace SoldeMex.Iec6205646Transport
{
  public enum Iec21WrappingMode
  {
    Auto,
    Disabled
  }
}
