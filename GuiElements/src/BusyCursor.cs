/*
 * Sets the wait cursor for the whole application for the life of a using block, then puts back
 * whatever override cursor was active before.
 */
using System;
using System.Windows.Input;

namespace GuiElements
{
    public class BusyCursor : IDisposable
    {
        private readonly Cursor _previousCursor;

        public BusyCursor()
        {
            _previousCursor = Mouse.OverrideCursor;
            Mouse.OverrideCursor = Cursors.Wait;
        }

        public void Dispose()
        {
            Restore();
        }

        private bool restored;

        /// <summary>
        /// Restores only once, and only while the override is still the wait cursor. A cursor set
        /// elsewhere in between is left alone, and a later Dispose does nothing.
        /// </summary>
        public void Restore()
        {
            if (!restored && Mouse.OverrideCursor == Cursors.Wait)
            {
                restored = true;
                Mouse.OverrideCursor = _previousCursor;
            }
        }
    }
}
