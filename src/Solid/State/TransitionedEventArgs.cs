/*
 * Carries the types of the state left and the state entered in a transition, set once by the
 * constructor and exposed only through read-only properties.
 */
using System;

namespace Solid.State
{
   public class TransitionedEventArgs : EventArgs
   {
      private Type _sourceState;
      private Type _targetState;

      public TransitionedEventArgs(Type sourceState, Type targetState)
      {
         _sourceState = sourceState;
         _targetState = targetState;
      }

      public Type SourceState
      {
         get { return _sourceState; }
      }

      public Type TargetState
      {
         get { return _targetState; }
      }
   }
}
