/*
 * One dialog row for a single file, mail item or mail attachment, with its own UWI, type and date
 * inputs, which it turns into an UploadItem. Each of the three public constructors picks the path,
 * extension, display text and name for its source. They all call a private constructor that checks
 * arguments, loads autocomplete choices and raises UwiChanged or TypeChanged when that text
 * changes. GetWellIds resolves the UWI text to well IDs; the controller uses it to decide whether
 * Upload may be enabled, and GetUploadItem copies it into the result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Teldera.Plugin.Uploader;
using Teldera.Utility;
using Wintellect.PowerCollections;

namespace Teldera.Plugin.DataSource.PelotonWellView
{
	public class WorkFlowDialogItemRow : BaseWorkFlowDialogItemRow
	{
		#region Constant

		/// <summary>
		/// Space and semicolon both split tag names, so "A1; B2" and "A1 B2" each give two tags.
		/// </summary>
		private static readonly char[] TRIM_CHARS = " ;".ToCharArray();

		#endregion

		#region Fields

		private readonly AttachmentTypeRepository attachmentTypeRepository;

		private readonly WellRepository wellRepository;

		private readonly string path;

		private readonly string extension;

		/// <summary>
		/// True only for rows built from a file name.
		/// </summary>
		private readonly bool deleteOnCompletion;

		#endregion

		#region Events

		public  event EventHandler UwiChanged;

		public  event EventHandler TypeChanged;

		#endregion

		#region Controls

	    private readonly WorkFlowDialogItemRowControls rowControls = new WorkFlowDialogItemRowControls();

	    #endregion

		#region Constructors

		private WorkFlowDialogItemRow(AttachmentTypeRepository typeRepository, WellRepository wellRepository, string defaultUwi,
		                              string path, string extension)
		{
			ArgumentValidator.ValidateNotNull(typeRepository, "typeRepository");

			ArgumentValidator.ValidateNotNull(wellRepository, "wellRepository");

			// defaultUwi must not be null, though it may be empty.
			ArgumentValidator.ValidateNotNull(defaultUwi, "defaultUwi");

			// path must be non-null and non-empty. extension only has to be non-null.
			ArgumentValidator.ValidateNotNullAndEmpty(path, "path");

			ArgumentValidator.ValidateNotNull(extension, "extension");

			this.attachmentTypeRepository = typeRepository;
			this.wellRepository = wellRepository;
			this.path = path;
			this.extension = extension;

            rowControls.UwiTextBox.AllChoices = wellRepository.GetAllTagNames();
		    // The default is set before the TextChanged handler is attached, so it never raises
		    // UwiChanged.
		    rowControls.UwiTextBox.SetTextSilent(defaultUwi);

		    rowControls.UwiTextBox.TextChanged += (sender, args) => InvokeUwiChanged();

            var typeNames = typeRepository.GetAllTagNames();
            typeNames.Add(WorkFlowDialogItemRowControls.UNSPECIFIED_TYPE);

            rowControls.TypeTextBox.AllChoices = typeNames;
		    rowControls.TypeTextBox.TextChanged += HandleTypeTextBoxTextChanged;
		}

		public WorkFlowDialogItemRow(string filename, AttachmentTypeRepository typeRepository, WellRepository wellRepository,
		                             string defaultUwi)
			: this(typeRepository, wellRepository, defaultUwi, filename, FileUtility.GetExtension(filename).SafeSubstring(0, 10))
		{
			deleteOnCompletion = true;

			Upload.Text = Path.GetFileName(filename);

			Name.Text = (Path.GetFileNameWithoutExtension(filename).SafeSubstring(0, 50));
		}

		public WorkFlowDialogItemRow(MailAttachment attachment, AttachmentTypeRepository typeRepository, WellRepository wellRepository,
		                             string defaultUwi)
			: this(typeRepository, wellRepository, defaultUwi, attachment.ActualFilename, FileUtility.GetExtension(attachment.OriginalName).SafeSubstring(0, 10))
		{
			deleteOnCompletion = false;

			// With a subject the label reads like "report.pdf (Weekly)"; without one it is just
			// the original name.
			Upload.Text = attachment.EmailSubject != null ? string.Format("{0} ({1})", attachment.OriginalName, attachment.EmailSubject) : attachment.OriginalName;
			Name.Text = Path.GetFileNameWithoutExtension(attachment.OriginalName).SafeSubstring(0, 50);
		}

		public WorkFlowDialogItemRow(MailItemInfo mailItem, AttachmentTypeRepository typeRepository, WellRepository wellRepository, string defaultUwi)
			: this(typeRepository, wellRepository, defaultUwi, mailItem.Filename, "txt".SafeSubstring(0, 10))
		{
			deleteOnCompletion = false;

			var subject = mailItem.Subject;

			Upload.Text = subject;
			Name.Text = (subject.SafeSubstring(0, 50));
		}

		#endregion

		#region Getters

		public override IList<Control> Controls
		{
			get
			{
				IList<Control> result = base.Controls;

                rowControls.AddControls(result);

				return result;
			}
		}

        public WorkFlowDialogItemRowControls RowControls
        {
            get { return rowControls; }
        }

		#endregion

		#region Methods

		public IList<string> GetWellIds()
		{
			// "A1; B2 ;C3" is trimmed, then split on spaces and semicolons with empty parts
			// dropped, giving A1, B2 and C3. An unknown tag gives a null entry in its place, order
			// and duplicates are kept, and empty text gives an empty list.
			var wellTagNames = rowControls.UwiTextBox.Text.Trim().Split(TRIM_CHARS, StringSplitOptions.RemoveEmptyEntries);

			IList<string> result = new List<string>(wellTagNames.Length);

			foreach (var wellTagName in wellTagNames)
			{
				var well = wellRepository.GetWellByTagName(wellTagName.Trim());
				result.Add(well == null ? null : well.ID);
			}

			return result;
		}

		#endregion

		#region Overriden Methods

		protected override BaseUploadItem GetUploadItem()
		{
			AttachmentType type = null;

			// N/A leaves type null. Other text is looked up and may also give null.
			if(rowControls.TypeTextBox.Text != WorkFlowDialogItemRowControls.UNSPECIFIED_TYPE)
			{
				type = attachmentTypeRepository.GetTypeByTagName(rowControls.TypeTextBox.Text);
			}

			var result = new UploadItem();

			result.Name = Name.Text;
			// Destination holds the raw UWI text, not the resolved IDs.
			result.Destination = rowControls.UwiTextBox.Text;
			result.CanBeCancelled = false;
			result.Path = path;
			// The flags are inverted: file rows get DeleteOnCompletion false and CanDelete true,
			// and mail rows get the reverse.
			result.DeleteOnCompletion = !deleteOnCompletion;
			result.CanDelete = deleteOnCompletion;
			result.Date = rowControls.DatePicker.Value;
			result.Extension = extension;
			result.Type = type;
			// May contain nulls for unknown tags; the controller keeps Upload disabled while any
			// checked row has one.
			result.WellIds = GetWellIds();

			return result;
		}

		#endregion

		#region Event Handlers

		private void HandleTypeTextBoxTextChanged(object sender, EventArgs e)
		{
			InvokeTypeChanged();
		}

		#endregion

	    #region Invokers

        protected virtual void InvokeUwiChanged()
		{
		    if (UwiChanged != null)
			{
		        UwiChanged(this, new EventArgs());
			}
		}

		protected virtual void InvokeTypeChanged()
		{
		    if (TypeChanged != null)
			{
		        TypeChanged(this, new EventArgs());
			}
		}

		#endregion
	}
}
