/*
 * Configures a list view of Roughneck rows: three fixed columns that cannot be resized, rows 20
 * pixels high, and one RoughneckViewRow created per index with the collection's BackColor.
 * RoughneckViewRow reads the two public column indexes to find its icon and description controls.
 */
using System.Collections.Generic;
using Teldera.UI.Controls;
using System.Drawing;
using Teldera.UI.Resources;
using Teldera.Utility;

namespace Teldera.Plugin.DataSource.Roughneck.UI
{
    public class RoughneckViewRowCollection: BaseListViewRowCollection<RoughneckViewItem, RoughneckViewRow>
    {
        #region constants
        //columns
        public const int ICON_COLUMN_INDEX  = 1;
        /// <summary>
        /// Both indexes point into cols: 1 is the 16-wide icon column and 2 is the left-aligned
        /// text column. Column 0 is the 2-wide centered column.
        /// </summary>
        public const int DESC_LABEL_COLUMN_INDEX = 2;
        #endregion

        #region member variables
        private Color backColor;
        #endregion

        #region columns
        /// <summary>
        /// Static, so every collection instance shares one column list.
        /// </summary>
        private readonly static IList<ListViewColumn> cols = new List<ListViewColumn>(3) 
        {
            new ListViewColumn(ListViewColumnType.AlignCenter, 2), 
            new ListViewColumn(ListViewColumnType.NoEdit, 16),
            new ListViewColumn(ListViewColumnType.AlignLeft, -1)
        };
        #endregion columns
        #region constructors
        public RoughneckViewRowCollection() : this(Colors.White)
        {
        }

        protected RoughneckViewRowCollection(Color backColor)
        {
            this.BackColor = backColor;
            this.BackColor = Colors.White;
            this.Columns = cols;
            this.ColumnsResizable = false;
            this.RowHeight = 20;

        }
        #endregion

        #region overrides
        protected override RoughneckViewRow CreateRow(int index, IList<ListViewColumn> columns)
        {
            // A row takes BackColor when it is created, so changing BackColor later does not
            // recolor rows that already exist.
            return new RoughneckViewRow(index, ToolTip, columns,BackColor);

        }

        #region Public properties

        public Color BackColor
        {
            get { return backColor; }
            set
            {
                backColor = value;
            }
        }
        #endregion



        protected override void DisposeRow(RoughneckViewRow row)
        {
            // Each row is disposed when the base collection releases it.
            row.Dispose();
        }
        #endregion
    }
}
