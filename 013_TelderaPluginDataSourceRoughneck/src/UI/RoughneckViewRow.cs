/*
 * Draws one list-view row for a RoughneckViewItem and turns mouse activity on the row into
 * row-level events. The constructor paints every column control and divider with the given back
 * color and subscribes to the row control's mouse events. Assigning Item pushes the item's display
 * text and icon into the column controls at the indexes defined by RoughneckViewRowCollection.
 * Changing selection or hover recolors the whole row: selection wins over hover, and hover wins
 * over the original color.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Teldera.UI.Controls;
using Teldera.Utility;
using Teldera.UI.Resources;

namespace Teldera.Plugin.DataSource.Roughneck.UI
{
    public class RoughneckViewRow: BaseLightweightListViewRow<RoughneckViewItem>
    {
        #region member variables
        /// <summary>
        /// Kept so SetRowColor can return to the row's own color once it is neither selected nor
        /// hovered.
        /// </summary>
        private readonly Color originalBackColor;
        #endregion member variables

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="RoughneckViewRow"/> class.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="toolTip">The tool tip.</param>
        /// <param name="columns">The columns.</param>
        /// <param name="backColor">Color of the back.</param>
        public RoughneckViewRow(int index, ToolTip toolTip, IList<ListViewColumn> columns, Color backColor)
            : base(index, toolTip, columns)
        {
            originalBackColor = backColor;
            foreach (var control in ColumnControls)
            {
                control.BackColor = backColor;
            }
            foreach (var divider in Dividers)
            {
                divider.BackColor = backColor;
                // Clears the divider's own cursor, so hovering a divider gets no cursor of its
                // own.
                divider.Cursor = null;
            }

            RowControl.MouseClick += Row_OnMouseClick;
            RowControl.MouseDown += Row_OnMouseDown;
            // The double-click is raised with EventArgs.Empty rather than the original arguments,
            // while the mouse-enter handler below passes its arguments through.
            RowControl.DoubleClick += (e, t) => OnDoubleClick(EventArgs.Empty);
            RowControl.MouseEnter += (e, t) => OnMouseEnter(t);
            RowControl.MouseLeave += Row_OnMouseLeave;
        }
        #endregion Constructors

        #region Public Events
        /// <summary>
        /// Occurs when the row is clicked.
        /// </summary> 
        public event EventHandler Click;

        /// <summary>
        /// Occurs when the row is double clicked.
        /// </summary>
        public event EventHandler DoubleClick;

        /// <summary>
        /// Occurs when the mouse enters the row.
        /// </summary>
        public event EventHandler MouseEnter;

        /// <summary>
        /// Occurs when the mouse leaves the row.
        /// </summary>
        public event EventHandler MouseLeave;
        #endregion Public Events

        #region Properties
        public LightweightRichLabel DescriptionLabel
        {
            // The 'as' cast yields null if the control at that index is not a
            // LightweightRichLabel, and the Item setter would then fail when it sets Text.
            get { return ColumnControls[RoughneckViewRowCollection.DESC_LABEL_COLUMN_INDEX] as LightweightRichLabel; }
        }

        public LightweightImageControl IconBox
        {
            get { return ColumnControls[RoughneckViewRowCollection.ICON_COLUMN_INDEX] as LightweightImageControl; }
        }

        /// <summary>
        /// Sets description, icon, and underlying model
        /// </summary>
        public override RoughneckViewItem Item
        {
            set
            {
                ArgumentValidator.ValidateNotNull(value, StringLibrary.Parameter_Value);
                // Assigning the same instance again does nothing. If an item's DisplayText changes
                // while the same object stays assigned, the label is not refreshed.
                if (!Object.ReferenceEquals(value, Item))
                {
                    base.Item = value;
                    DescriptionLabel.Text = Item.Item.DisplayText;
                    IconBox.Image = Item.Icon;
                }
            }
        }

        /// <summary>
        /// Sets whether or not the row is selected.
        /// </summary>
        public override bool IsSelected
        {
            set
            {
                // Recolors only on an actual change, so setting the same value repeatedly does no
                // repainting.
                if (IsSelected != value)
                {
                    base.IsSelected = value;
                    SetRowColor();
                }
            }
        }

        /// <summary>
        /// Sets whether or not the mouse is hovering over the row.
        /// </summary>
        public override bool IsHighlighted
        {
            set
            {
                if (IsHighlighted != value)
                {
                    base.IsHighlighted = value;
                    SetRowColor();
                }
            }
        }
        #endregion Properties

        #region Protected Methods
        /// <summary>
        /// Raises the <see cref="Click"/> event.
        /// </summary>
        protected virtual void OnClick(EventArgs e)
        {
            ArgumentValidator.ValidateNotNull(e, StringLibrary.Parameter_e);

            if (Click != null)
            {
                Click(this, e);
            }
        }

        /// <summary>
        /// Raises the <see cref="DoubleClick"/> event.
        /// </summary>
        protected virtual void OnDoubleClick(EventArgs e)
        {
            ArgumentValidator.ValidateNotNull(e, StringLibrary.Parameter_e);

            if (DoubleClick != null)
            {
                DoubleClick(this, e);
            }
        }

        /// <summary>
        /// Raises the <see cref="MouseEnter"/> event.
        /// </summary>
        protected virtual void OnMouseEnter(EventArgs e)
        {
            ArgumentValidator.ValidateNotNull(e, StringLibrary.Parameter_e);

            if (MouseEnter != null)
            {
                MouseEnter(this, e);
            }
        }

        /// <summary>
        /// Raises the <see cref="MouseLeave"/> event.
        /// </summary>
        protected virtual void OnMouseLeave(EventArgs e)
        {
            ArgumentValidator.ValidateNotNull(e, StringLibrary.Parameter_e);

            if (MouseLeave != null)
            {
                MouseLeave(this, e);
            }
        }
        #endregion

        #region Events / Delegates
        private void Row_OnMouseDown(object e, MouseEventArgs t)
        {
            // Pressing on an unselected row without Ctrl selects it at once, before the click
            // completes. With Ctrl held, or on an already selected row, the press does nothing
            // here.
            if (!IsSelected && (Control.ModifierKeys & Keys.Control) == 0)
            {
                OnSelectClick(EventArgs.Empty);
            }
        }

        private void Row_OnMouseClick(object e, MouseEventArgs t)
        {
            // A left click goes through the base class's OnSelectClick, and any other button, such
            // as the right one, raises Click. A left press on an unselected row without Ctrl
            // therefore calls OnSelectClick twice: once on mouse down and once on click.
            if (t.Button == MouseButtons.Left)
            {
                OnSelectClick(EventArgs.Empty);
            }
            else
            {
                OnClick(EventArgs.Empty);
            }
        }

        private void ImageBox_DoubleClick(object e, EventArgs t)
        {
            OnDoubleClick(EventArgs.Empty);
        }

        private void SetRowColor()
        {
            // Example: a row that is both selected and hovered gets RowSelection, and a row that
            // is neither gets originalBackColor.
            Color color = IsSelected
                ? Colors.GenericListView.RowSelection
                : IsHighlighted ? Colors.GenericListView.RowHighlight : originalBackColor;

            // The row control, every column control and every divider are given the same color, so
            // the row shows as one block.
            RowControl.BackColor = color;

            foreach (var control in ColumnControls)
            {
                control.BackColor = color;
            }

            foreach (var divider in Dividers)
            {
                divider.BackColor = color;
            }
        }

        private void ColumnControl_MouseEnter(object e, EventArgs t)
        {
            OnMouseEnter(t);
        }

        private void Row_OnMouseLeave(object e, EventArgs t)
        {
            OnMouseLeave(t);
        }
        #endregion Events / Delegates
    }
}
