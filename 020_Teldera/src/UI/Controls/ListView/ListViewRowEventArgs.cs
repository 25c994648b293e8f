/*
 * Event data that carries the list view row an event concerns.
 */
using System;

namespace Teldera.UI.Controls
{
    public class ListViewRowEventArgs<TRow> : EventArgs
    {
        public ListViewRowEventArgs(TRow row)
        {
            Row = row;
        }

        public TRow Row { get; private set; }
    }
}
