/*
 * Opens a DBA connection for the length of a using block when it is not already open, and on
 * Dispose closes it only in that case, so an enclosing scope's open connection stays open.
 */
using System;
using System.Data;

namespace Structure
{
    public class DbaConnectionScope : IDisposable
    {
        public DbaConnectionScope(DBA dba)
        {
            this.Dba = dba;
            this.WasOpen = true;
            if (this.Dba.State != ConnectionState.Open)
            {
                this.WasOpen = false;
                this.Dba.OpenDBConnection();
            }
        }

        public DBA Dba { get; private set; }

        public bool WasOpen { get; private set; }

        public void Dispose()
        {
            if (!this.WasOpen)
            {
                this.Dba.CloseDBConnection();
            }
        }
    }
}
