/*
 * Carries the details of one completed transition to StateChanged handlers: the state left, the
 * state entered, the event that caused it and the caller's optional argument object. Instances are
 * set once in the constructor, and the equality members compare all four values.
 */
using System;

namespace Add.Patterns.Generic {
  public class StateChangedArgs<TState, TEvent> : IEquatable<StateChangedArgs<TState, TEvent>> {
    public StateChangedArgs(TState previousState, TState newState, TEvent @event, object args) {
      PreviousState = previousState;
      NewState = newState;
      Event = @event;
      Args = args;
    }

    public TState PreviousState { get; private set; }
    public TState NewState { get; private set; }
    public TEvent Event { get; private set; }
    public object Args { get; private set; }

    #region Equality members 

    public override bool Equals(object obj) {
      if (obj == null)
        return false;
      if (ReferenceEquals(this, obj))
        return true;
      // The exact-type check keeps a derived-class instance from comparing equal to a base
      // instance.
      if (obj.GetType() != typeof(StateChangedArgs<TState, TEvent>))
        return false;
      return Equals((StateChangedArgs<TState, TEvent>)obj);
    }

    public bool Equals(StateChangedArgs<TState, TEvent> other) {
      if (other == null)
        return false;
      if (ReferenceEquals(this, other))
        return true;
      // The static object.Equals treats two nulls as equal and otherwise defers to each value's
      // own Equals, so Args is compared by whatever equality its runtime type defines.
      return Equals(other.PreviousState, PreviousState) && Equals(other.NewState, NewState) && Equals(other.Event, Event) && Equals(other.Args, Args);
    }

    public override int GetHashCode() {
      unchecked {
        // Value types skip the null test and hash directly; a null reference contributes 0 before
        // being mixed in with the factor 397.
        int result = (typeof(TState).IsValueType || PreviousState != null ? PreviousState.GetHashCode() : 0);
        result = (result * 397) ^ (typeof(TState).IsValueType || NewState != null ? NewState.GetHashCode() : 0);
        result = (result * 397) ^ (typeof(TEvent).IsValueType || Event != null ? Event.GetHashCode() : 0);
        result = (result * 397) ^ (Args != null ? Args.GetHashCode() : 0);
        return result;
      }
    }

    public static bool operator ==(StateChangedArgs<TState, TEvent> left, StateChangedArgs<TState, TEvent> right) {
      return Equals(left, right);
    }

    public static bool operator !=(StateChangedArgs<TState, TEvent> left, StateChangedArgs<TState, TEvent> right) {
      return !Equals(left, right);
    }

    #endregion
  }
}
