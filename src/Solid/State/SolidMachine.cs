using System;
using System.Collections.Generic;

namespace Solid.State
{
   /// <summary>
   /// A state machine whose states are types. The first configured state is the start state. Each
   /// state type gets one instance, created on its first entry and kept for the machine's life.
   /// </summary>
   public class SolidMachine<TTrigger>
   {
      private object _context;
      private List<StateConfiguration> _states = new List<StateConfiguration>();
      private Dictionary<Type, ISolidState> _instances = new Dictionary<Type, ISolidState>();
      private Type _currentState;

      public SolidMachine(object context)
      {
         _context = context;
      }

      /// <summary>
      /// Raised after the target state has been entered.
      /// </summary>
      public event EventHandler<TransitionedEventArgs> Transitioned;

      public ISolidState CurrentState
      {
         get { return _currentState == null ? null : GetInstance(_currentState); }
      }

      /// <summary>
      /// Returns the configuration of a state, adding the state on the first call.
      /// </summary>
      public StateConfiguration State<TState>() where TState : ISolidState
      {
         StateConfiguration state = _states.Find(s => s.StateType == typeof(TState));
         if (state == null)
         {
            state = new StateConfiguration(this, typeof(TState));
            _states.Add(state);
         }
         return state;
      }

      /// <summary>
      /// Enters the first configured state.
      /// </summary>
      public void Start()
      {
         GoTo(_states[0].StateType);
      }

      /// <summary>
      /// Moves along the first transition of the current state for this trigger whose guard holds.
      /// The state is exited before the guards are asked, so they see what it stored on exit; when
      /// none holds, the state is entered again. A trigger the state has no transition for does
      /// nothing.
      /// </summary>
      public void Trigger(TTrigger trigger)
      {
         StateConfiguration state = _states.Find(s => s.StateType == _currentState);
         if (state == null)
            return;

         List<Transition> transitions = state.Transitions.FindAll(t => EqualityComparer<TTrigger>.Default.Equals(t.Trigger, trigger));
         if (transitions.Count == 0)
            return;

         GetInstance(_currentState).Exiting(_context);
         Transition transition = transitions.Find(t => t.Guard == null || t.Guard());
         GoTo(transition == null ? _currentState : transition.TargetState);
      }

      private void GoTo(Type targetState)
      {
         Type sourceState = _currentState;
         _currentState = targetState;
         GetInstance(targetState).Entering(_context);

         EventHandler<TransitionedEventArgs> handler = Transitioned;
         if (handler != null)
            handler(this, new TransitionedEventArgs(sourceState, targetState));
      }

      private ISolidState GetInstance(Type stateType)
      {
         ISolidState instance;
         if (!_instances.TryGetValue(stateType, out instance))
         {
            instance = (ISolidState)Activator.CreateInstance(stateType);
            _instances.Add(stateType, instance);
         }
         return instance;
      }

      public class StateConfiguration
      {
         private SolidMachine<TTrigger> _machine;
         internal Type StateType;
         internal List<Transition> Transitions = new List<Transition>();

         internal StateConfiguration(SolidMachine<TTrigger> machine, Type stateType)
         {
            _machine = machine;
            StateType = stateType;
         }

         public TransitionConfiguration On(TTrigger trigger)
         {
            return On(trigger, null);
         }

         public TransitionConfiguration On(TTrigger trigger, Func<bool> guard)
         {
            return new TransitionConfiguration(this, trigger, guard);
         }

         public StateConfiguration State<TState>() where TState : ISolidState
         {
            return _machine.State<TState>();
         }
      }

      public class TransitionConfiguration
      {
         private StateConfiguration _state;
         private TTrigger _trigger;
         private Func<bool> _guard;

         internal TransitionConfiguration(StateConfiguration state, TTrigger trigger, Func<bool> guard)
         {
            _state = state;
            _trigger = trigger;
            _guard = guard;
         }

         public StateConfiguration GoesTo<TState>() where TState : ISolidState
         {
            _state.Transitions.Add(new Transition(_trigger, _guard, typeof(TState)));
            return _state;
         }
      }

      internal class Transition
      {
         internal TTrigger Trigger;
         internal Func<bool> Guard;
         internal Type TargetState;

         internal Transition(TTrigger trigger, Func<bool> guard, Type targetState)
         {
            Trigger = trigger;
            Guard = guard;
            TargetState = targetState;
         }
      }
   }
}
