/*
 * Sets the mouse override to the wait cursor for the life of a using block. Dispose restores the
 * previous override, so nested scopes unwind correctly.
 */
using System;
using System.Windows.Input;

namespace Dial.PlugIns.Standard.Offline
{
   public sealed class WaitCursor : IDisposable
   {
      private readonly Cursor _previousCursor;

      public WaitCursor()
      {
         _previousCursor = Mouse.OverrideCursor;
         Mouse.OverrideCursor = Cursors.Wait;
      }

      public void Dispose()
      {
         Mouse.OverrideCursor = _previousCursor;
      }
   }
}
