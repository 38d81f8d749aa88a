using System;
using System.Windows.Forms;

namespace GarraLix.Addin
{
    /// <summary>
    /// Shows the wait cursor for the life of a using block and then restores the previous cursor.
    /// </summary>
    public class WaitCursor : IDisposable
    {
        private readonly Cursor _previousCursor;

        public WaitCursor()
        {
            _previousCursor = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
        }

        public void Dispose()
        {
            Cursor.Current = _previousCursor;
        }
    }
}
