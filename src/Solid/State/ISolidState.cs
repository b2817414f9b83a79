namespace Solid.State
{
   /// <summary>
   /// A state of a SolidMachine. The machine hands its context to the state on every entry and
   /// exit.
   /// </summary>
   public interface ISolidState
   {
      void Entering(object context);

      void Exiting(object context);
   }
}
