/*
 * Stores the transitions a finite state machine may take, keyed by event, in two separate
 * dictionaries. A unidirectional event has a single target state, while a multidirectional event
 * has a target for each source state. An event may be registered in only one of the two
 * dictionaries, which the Add methods check before inserting. The Contains methods let a caller
 * probe before calling the Get methods, which throw ArgumentException when a key is missing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Add.Patterns.Generic {
  public class TransitionMap<TEvent, TState> {
    public bool IsEmpty
    {
      // The map counts as empty only when neither dictionary holds a single event.
      get { return !_multidirectionalMap.Any() && !_unidirectionalMap.Any(); }
    }

    public bool ContainsUnidirectionalEvent(TEvent @event) {
      return _unidirectionalMap.ContainsKey(@event);
    }

    public bool ContainsMultidirectionalEvent(TEvent @event) {
      return _multidirectionalMap.ContainsKey(@event);
    }

    public bool ContainsMultidirectionalTransition(TEvent @event, TState state) {
      // The event is checked first so that the inner dictionary lookup never runs for an event
      // that has no source-state table.
      return ContainsMultidirectionalEvent(@event) && _multidirectionalMap[@event].ContainsKey(state);
    }

    public void AddUnidirectional(TEvent @event, TState stateTo) {
      try {
        if (ContainsMultidirectionalEvent(@event))
          throw new ArgumentException(string.Format("Transition map already contains multidirectional event: {0}. Unidirectional can no be added", @event));
        if (ContainsUnidirectionalEvent(@event))
          throw new ArgumentException(string.Format("Transition already exists for unidirectional event: {0}", @event));
        _unidirectionalMap.Add(@event, stateTo);
      }
      catch (ArgumentException ex) {
        throw new ArgumentException(string.Format("Transition already exists for unidirectional event: {0}", @event), ex);
      }
    }

    public void AddMultidirectional(TEvent @event, TState stateFrom, TState stateTo) {
      try {
        if (ContainsUnidirectionalEvent(@event))
          throw new ArgumentException(string.Format("Transition map already contains unidirectional event: {0}. Multidirectional can no be added", @event));
        // The inner source-to-target table is created on the first transition added for an event,
        // so later calls for the same event just add source states to it.
        if (!ContainsMultidirectionalEvent(@event))
          _multidirectionalMap.Add(@event, new Dictionary<TState, TState>());
        // Dictionary.Add throws if stateFrom already has a target for this event, which the catch
        // below reports together with the event and the state.
        _multidirectionalMap[@event].Add(stateFrom, stateTo);
      }
      catch (ArgumentException ex) {
        throw new ArgumentException(string.Format("Transition already exists for multidirectional event: {0} and stateFrom: {1}", @event, stateFrom), ex);
      }
    }

    public TState GetUnidirectional(TEvent @event) {
      try {
        return _unidirectionalMap[@event];
      }
      catch (KeyNotFoundException ex) {
        throw new ArgumentException(string.Format("Transition not found for unidirectional event:{0}", @event), ex);
      }
    }

    public TState GetMultidirectional(TEvent @event, TState stateFrom) {
      try {
        // A missing event or a missing source state both surface as KeyNotFoundException and are
        // turned into one ArgumentException naming both values.
        return _multidirectionalMap[@event][stateFrom];
      }
      catch (KeyNotFoundException ex) {
        throw new ArgumentException(string.Format("Transition not found for multidirectional event: {0} and stateFrom: {1}", @event, stateFrom), ex);
      }
    }

    #region Private members

    /// <summary>
    /// Maps an event to a table of source state to target state, e.g. Open to {Closed to Opened}.
    /// </summary>
    private readonly Dictionary<TEvent, Dictionary<TState, TState>> _multidirectionalMap = new Dictionary<TEvent, Dictionary<TState, TState>>();
    private readonly Dictionary<TEvent, TState> _unidirectionalMap = new Dictionary<TEvent, TState>();

    #endregion
  }
}
