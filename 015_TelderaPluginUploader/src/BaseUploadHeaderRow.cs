/*
 * Builds the header row of an upload table: three captions (name, destination, progress) and a
 * button captioned with the status header, each docked to fill its cell with ellipsis for
 * overflowing text. The constructor gathers them into one array whose order fixes their columns.
 * AddToTable places each control into row HEADER_ROW, and Dispose releases the same set.
 * CancelButton exposes the button so callers can attach a click handler.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Teldera.UI.Resources;

namespace Teldera.Plugin.Uploader
{
    public class BaseUploadHeaderRow : IDisposable
    {

        /// <summary>
        /// Row index that AddToTable uses for every header control; protected so subclasses can
        /// place extra controls in the same row.
        /// </summary>
        protected const int HEADER_ROW = 0;

        readonly Label name = new Label
                               {
                                   AutoSize = false,
                                   AutoEllipsis = true,
                                   Dock = DockStyle.Fill,
                                   TextAlign = ContentAlignment.MiddleLeft,
                                   Text = ResourceStrings.HEADER_NAME,
                               };

        readonly Label destination = new Label
                                      {
                                          AutoSize = false,
                                          AutoEllipsis = true,
                                          Dock = DockStyle.Fill,
                                          TextAlign = ContentAlignment.MiddleLeft,
                                          Text = ResourceStrings.HEADER_DESTINATION,
                                      };

        readonly Label uploadProgress = new Label
                                         {
                                             AutoSize = false,
                                             AutoEllipsis = true,
                                             Dock = DockStyle.Fill,
                                             TextAlign = ContentAlignment.MiddleLeft,
                                             Text = ResourceStrings.HEADER_PROGRESS,
                                         };

        //Renamed to avoid confusion with
        //Windows event handlers
        readonly Button cancel_Button = new Button
                                                 {
                                                     AutoSize = false,
                                                     AutoEllipsis = true,
                                                     Dock = DockStyle.Fill,
                                                     Font = SystemFonts.DefaultFont,
                                                     Text = ResourceStrings.HEADER_STATUS,
                                                     Margin = new Padding(0, 1, 0, 1),
                                                     //use default font
                                                     //this way, it can be bold
                                                 };
        
        /// <summary>
        /// Header controls in column order; AddToTable and Dispose both walk this array, so a
        /// control must be listed here to be placed and disposed.
        /// </summary>
        private readonly Control[] controls;

        public BaseUploadHeaderRow()
        {
            // The order here decides the columns: name goes to column 0, destination to 1,
            // progress to 2 and the button to 3.
            controls = new Control[] {name, destination, uploadProgress, 
                cancel_Button};
        }

        public Button CancelButton
        {
            get { return cancel_Button; }
        }

        /// <summary>
        /// Adds all the controls to the parents desired position
        /// </summary>
        /// <param name="table"></param>
        public virtual void AddToTable(TableLayoutPanel table)
        {
            // The array index is the column, so the four controls fill columns 0 through 3 of
            // HEADER_ROW.
            for (int i = 0; i < controls.Length; ++i)
            {
                table.Controls.Add(controls[i], i, HEADER_ROW);
            }
        }

        public virtual void Dispose()
        {
            // Disposes each header control; these are the same instances placed in the table, so
            // call this only once the row is no longer shown.
            for (int i = 0; i < controls.Length; ++i)
            {
                controls[i].Dispose();
            }
        }
    }
}
