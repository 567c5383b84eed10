/*
 * Internal two-value connection state: Disconnected or Connected.
 */
namespace SoldeMex.Iec6205646Transport
{
  internal enum State
  {
    Disconnected,
    Connected
  }
}
