/*
 * Groups three input controls used by both item rows and the common row: a multi-word UWI
 * autocomplete box, a type autocomplete box and a date picker. AddControls adds them in UWI, type,
 * date order, the order the header labels use.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Teldera.UI.Controls;
using Teldera.Utility;

namespace Teldera.Plugin.DataSource.PelotonWellView
{
    public class WorkFlowDialogItemRowControls
    {
        /// <summary>
        /// Extra type choice meaning no type; GetUploadItem maps it to a null type.
        /// </summary>
        public const string UNSPECIFIED_TYPE = "N/A";

        private readonly AutoCompleteTextBox uwiTextBox = new AutoCompleteTextBox
        {
            AutoSize = false,
            Dock = DockStyle.Fill,
            DropDownWidth = 300,
            FocusOnMouseEnter = false,
            MultiWordMode = true,
            WordSeparatorPattern = @"[ ;][^ ;]",
            WordSeparator = "; "
		};

        private readonly AutoCompleteTextBox typeTextBox = new AutoCompleteTextBox
		{
            AutoSize = false,
            Dock = DockStyle.Fill,
            DropDownWidth = 300,
            FocusOnMouseEnter = false
		};

        private readonly DateTimePicker datePicker = new DateTimePicker
		{
            CustomFormat = DateUtility.STANDARD_DATE_FORMAT,
            Format = DateTimePickerFormat.Custom,
            Value = DateTime.Now
		};

        public WorkFlowDialogItemRowControls()
        {
        }

        public AutoCompleteTextBox UwiTextBox
        {
            get { return uwiTextBox; }
        }

        public AutoCompleteTextBox TypeTextBox
        {
            get { return typeTextBox; }
        }

        public DateTimePicker DatePicker
        {
            get { return datePicker; }
        }

        public void AddControls(ICollection<Control> controls)
        {
            // A null collection throws before any control is added.
            ArgumentValidator.ValidateNotNull(controls, "controls");
            controls.Add(uwiTextBox);
            controls.Add(typeTextBox);
            controls.Add(datePicker);
        }
    }
}
