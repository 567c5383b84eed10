/*
 * Runs a thread-safe finite state machine that moves between states of type TState in response to
 * events of type TEvent, using the transitions stored in a TransitionMap. NextState looks the
 * event up first as a unidirectional transition and then as a multidirectional one, and swaps the
 * current state under a private lock. After the lock is released it raises StateChanged with the
 * previous state, the new state, the event and an optional argument object. Reset returns the
 * machine to the state it was built with, and FiniteStateMachineException reports events or source
 * states that the map does not cover.
 */
using System;
using System.Runtime.Serialization;

namespace Add.Patterns.Generic {
  public class FiniteStateMachine<TState, TEvent> : IEquatable<FiniteStateMachine<TState, TEvent>> {
    public FiniteStateMachine(TState initialState, TransitionMap<TEvent, TState> transitionMap) {
      // The null check applies only to reference types, because a value-type state can never be
      // null and the comparison would be meaningless for it.
      if (!typeof(TState).IsValueType && (initialState == null))
        throw new ArgumentNullException("initialState");
      if (transitionMap == null)
        throw new ArgumentNullException("transitionMap");
      // A map with no transitions is rejected because every later call to NextState on it would
      // throw.
      if (transitionMap.IsEmpty)
        throw new ArgumentException("transitionMap must not be empty");

      _initialState = initialState;
      _transitionMap = transitionMap;
      _currentState = initialState;
    }

    /// <summary>    
    ///  Note (1) StateChanged event fires on same thread in which NextState method has been called.
    ///  Note (2) Any exception thrown in the StateChanged event handler will bubble up through the NextState method.
    /// A handler need to take care of any exception thrown by itself in order to not break the application.
    ///</summary>
    public event Action<object, StateChangedArgs<TState, TEvent>> StateChanged;

    public TState CurrentState {
      get {
        // The read is locked so a caller never sees a state midway through a swap done by
        // NextState on another thread.
        lock (_changeStateLock) return _currentState;
      }
    }

    public TState NextState(TEvent @event) {
      return NextState(@event, null);
    }

    /// <summary>
    /// The optional args object is not used to pick a transition; it is only passed through to
    /// StateChanged handlers in StateChangedArgs.Args.
    /// </summary>
    public TState NextState(TEvent @event, object args) {
      TState previousState;
      TState newState;

      // Unidirectional events win: such an event always leads to its one target state, whatever
      // the current state is.
      if (_transitionMap.ContainsUnidirectionalEvent(@event)) {
        lock (_changeStateLock) {
          newState = _transitionMap.GetUnidirectional(@event);
          previousState = _currentState;
          _currentState = newState;
        }
      }
      else if (_transitionMap.ContainsMultidirectionalEvent(@event)) {
        lock (_changeStateLock) {
          // For a multidirectional event the target depends on the current state, e.g. with Open
          // mapped from Closed to Opened, calling NextState(Open) while Closed yields Opened, but
          // while Opened it throws.
          if (!_transitionMap.ContainsMultidirectionalTransition(@event, CurrentState))
            throw new FiniteStateMachineException("current state {0} for event {1} not exists in transitionMap", CurrentState, @event);
          newState = _transitionMap.GetMultidirectional(@event, CurrentState);
          previousState = _currentState;
          _currentState = newState;
        }
      }
      else throw new FiniteStateMachineException("event {0} not exists in transitionMap", @event);

      // The event is raised outside the lock, so handlers do not block other threads' transitions,
      // and another transition may complete before a handler runs.
      OnStateChanged(previousState, newState, @event, args);

      return newState;
    }

    public void Reset() {
      lock (_changeStateLock) _currentState = _initialState;
    }

    #region Event raising

    private void OnStateChanged(TState previousState, TState newState, TEvent happenedEvent, object happenedEventArgs) {
      // Copying the delegate to a local means a handler removed after the null check cannot turn
      // the call into a null invocation.
      var handler = StateChanged;
      if (handler == null)
        return;

      handler(this, new StateChangedArgs<TState, TEvent>(previousState, newState, happenedEvent, happenedEventArgs));
    }

    #endregion

    #region Equality members

    public override bool Equals(object obj) {
      if (obj == null)
        return false;
      if (ReferenceEquals(this, obj))
        return true;
      // The exact-type check makes an instance of a derived class never equal to a base-class
      // machine.
      if (obj.GetType() != typeof(FiniteStateMachine<TState, TEvent>))
        return false;
      return Equals((FiniteStateMachine<TState, TEvent>)obj);
    }

    public bool Equals(FiniteStateMachine<TState, TEvent> other) {
      if (other == null)
        return false;
      if (ReferenceEquals(this, other))
        return true;
      // The map is compared with object.Equals, and TransitionMap defines no equality of its own,
      // so two machines are equal only if they share one map instance and hold equal current and
      // initial states.
      return Equals(other.CurrentState, CurrentState) && Equals(other._transitionMap, _transitionMap) && Equals(other._initialState, _initialState);
    }

    public override int GetHashCode() {
      unchecked {
        // Each field is folded in by multiplying by 397 and XOR-ing the next hash; unchecked lets
        // the multiplication wrap instead of throwing on overflow.
        int result = CurrentState.GetHashCode();
        result = (result * 397) ^ (_transitionMap != null ? _transitionMap.GetHashCode() : 0);
        result = (result * 397) ^ _initialState.GetHashCode();
        return result;
      }
    }

    public static bool operator ==(FiniteStateMachine<TState, TEvent> left, FiniteStateMachine<TState, TEvent> right) {
      return Equals(left, right);
    }

    public static bool operator !=(FiniteStateMachine<TState, TEvent> left, FiniteStateMachine<TState, TEvent> right) {
      return !Equals(left, right);
    }

    #endregion

    #region Private members

    private readonly object _changeStateLock = new object();
    private readonly TransitionMap<TEvent, TState> _transitionMap = new TransitionMap<TEvent, TState>();

    private TState _currentState;
    private readonly TState _initialState;
    #endregion
  }


  [Serializable]
  public class FiniteStateMachineException : Exception {
    /// <summary>
    /// The message is a composite format string filled from args, e.g. ("event {0} not exists",
    /// "Stop") gives "event Stop not exists".
    /// </summary>
    public FiniteStateMachineException(string message, params object[] args) : base(string.Format(message, args)) {
    }
    public FiniteStateMachineException(string message, Exception innerException) : base(message, innerException) { }
    protected FiniteStateMachineException(SerializationInfo info, StreamingContext context) : base(info, context) { }
  }
}
