using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Teldera.DataStore;
using Teldera.Plugin.DataSource.SharePoint.API;
using Teldera.Plugin.DataSource.SharePoint.Configuration;
using Teldera.Plugin.Uploader;
using Teldera.Utility;

namespace Teldera.Plugin.DataSource.SharePoint
{
	/// <summary>
	/// The upload dialog for a SharePoint library or folder: one row per dropped file, mail or
	/// attachment, with its name and a box per modifiable column of the rule set. Columns named by
	/// the set's rules start with the item's property (Name, Subject or Sender).
	/// </summary>
	public class WorkFlowDialogController : BaseWorkFlowDialogController
	{
		private readonly SharePointEntity destinationFolder;
		private readonly SiteConfiguration siteConfiguration;
		private readonly UploadRuleSet ruleSet;

		public WorkFlowDialogController(DataStoreManager dataStoreManager, SharePointEntity destinationFolder, SiteConfiguration siteConfiguration, UploadRuleSet ruleSet)
			: base(dataStoreManager, new Rectangle(300, 300, 0, 0))
		{
			// siteConfiguration is not checked and may be null.
			ArgumentValidator.ValidateNotNull(destinationFolder, "destinationFolder");
			ArgumentValidator.ValidateNotNull(ruleSet, "ruleSet");
			this.destinationFolder = destinationFolder;
			this.siteConfiguration = siteConfiguration;
			this.ruleSet = ruleSet;
			// Mails given as files are deleted after upload unless the caller clears this flag.
			DeleteEmails = true;
			Dialog.Text = Crawler.ITEM_SOURCE;
		}

		/// <summary>Whether mails (given as files) are deleted once uploaded.</summary>
		public bool DeleteEmails { get; set; }

		protected override void InitializeTable(TableLayoutPanel table)
		{
			// Two fixed columns plus one per modifiable column, all sharing the width equally. For
			// example, 3 modifiable columns give 5 columns at 20% each.
			table.ColumnCount = 2 + ruleSet.ModifiableColumns.Count;
			table.ColumnStyles.Clear();
			for (int i = 0; i < table.ColumnCount; i++)
				table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f / table.ColumnCount));
		}

		protected override BaseWorkFlowDialogHeaderRow CreateHeaderRow()
		{
			return new HeaderRow(ruleSet.ModifiableColumns);
		}

		protected override BaseWorkFlowDialogCommonRow CreateCommonRow(IList<BaseWorkFlowDialogItemRow> itemRows)
		{
			return new CommonRow(itemRows, ruleSet.ModifiableColumns.Count);
		}

		protected override BaseWorkFlowDialogItemRow CreateItemRowForFile(string filename)
		{
			// A file has no subject or sender, so rules on those properties never fill anything
			// for it, and the file is never deleted.
			return Row(filename, Path.GetFileName(filename), null, null, false);
		}

		protected override BaseWorkFlowDialogItemRow CreateItemRowForEmail(MailItemInfo mailItem)
		{
			return Row(mailItem.Filename, Path.GetFileName(mailItem.Filename), mailItem.Subject, mailItem.SenderEmailAddress, DeleteEmails);
		}

		protected override BaseWorkFlowDialogItemRow CreateItemRowForAttachment(MailAttachment attachment)
		{
			// Attachments are always deleted after upload. The row is named after the attachment's
			// original name, while the path is the file actually read.
			return Row(attachment.ActualFilename, attachment.OriginalName, attachment.EmailSubject, attachment.EmailSender, true);
		}

		private BaseWorkFlowDialogItemRow Row(string path, string name, string subject, string sender, bool deleteOnCompletion)
		{
			IDictionary<string, string> properties = new Dictionary<string, string> { { "Name", name }, { "Subject", subject }, { "Sender", sender } };
			ItemRow row = new ItemRow(this, path, UploadItem.GetValidName(name, true), deleteOnCompletion);
			foreach (string column in ruleSet.ModifiableColumns)
			{
				// Choice columns get a combo box filled with the rule set's values. Every other
				// type gets a text box.
				Control box = ruleSet.GetColumnType(column) == ColumnType.Choice ? (Control)new ComboBox { Dock = DockStyle.Fill } : new TextBox { Dock = DockStyle.Fill };
				if (box is ComboBox)
					((ComboBox)box).Items.AddRange(ruleSet.GetColumnValues(column).ToArray());
				row.Columns[column] = box;
			}
			foreach (UploadPropertyRule rule in ruleSet.Rules)
			{
				string value;
				// Path.GetExtension includes the dot, so a rule's Extension must include it too.
				// For example, ".msg" matches "a.MSG".
				bool extensionMatches = rule.Extension == UploadPropertyRule.WILDCARD_EXTENSION || string.Equals(rule.Extension, Path.GetExtension(name), StringComparison.OrdinalIgnoreCase);
				// Rules are applied in order, so a later rule for the same column overwrites an
				// earlier one.
				if (extensionMatches && properties.TryGetValue(rule.Property, out value) && value != null)
				{
					// A modifiable column is prefilled and can still be edited. Any other column
					// gets a fixed value that is not shown.
					if (row.Columns.ContainsKey(rule.Column))
						row.Columns[rule.Column].Text = value;
					else
						row.FixedValues[rule.Column] = value;
				}
			}
			InitItemRow(row);
			return row;
		}

		private class HeaderRow : BaseWorkFlowDialogHeaderRow
		{
			private readonly IList<Control> controls;

			public HeaderRow(IList<string> columns)
			{
				controls = base.Controls;
				// One label per modifiable column, in the rule set's order.
				foreach (string column in columns)
					controls.Add(CreateDefaultLabel(column));
			}

			public override IList<Control> Controls
			{
				get { return controls; }
			}
		}

		private class CommonRow : BaseWorkFlowDialogCommonRow
		{
			private readonly IList<Control> controls;

			public CommonRow(IEnumerable<BaseWorkFlowDialogItemRow> itemRows, int columns)
				: base(itemRows)
			{
				controls = base.Controls;
				// An empty label per modifiable column keeps this row's cells in line with the
				// header.
				for (int i = 0; i < columns; i++)
					controls.Add(new Label());
			}

			public override IList<Control> Controls
			{
				get { return controls; }
			}
		}

		private class ItemRow : BaseWorkFlowDialogItemRow
		{
			public readonly IDictionary<string, Control> Columns = new Dictionary<string, Control>();
			public readonly IDictionary<string, string> FixedValues = new Dictionary<string, string>();
			private readonly WorkFlowDialogController owner;
			private readonly string path;
			private readonly bool deleteOnCompletion;

			public ItemRow(WorkFlowDialogController owner, string path, string name, bool deleteOnCompletion)
			{
				this.owner = owner;
				this.path = path;
				this.deleteOnCompletion = deleteOnCompletion;
				Upload.Text = Path.GetFileName(path);
				Name.Text = name;
			}

			public override IList<Control> Controls
			{
				get
				{
					IList<Control> controls = base.Controls;
					foreach (Control box in Columns.Values)
						controls.Add(box);
					return controls;
				}
			}

			protected override BaseUploadItem GetUploadItem()
			{
				// Fixed values come first. Non-empty box text overrides them, while an empty box
				// leaves the fixed value or no value.
				IDictionary<string, string> values = new Dictionary<string, string>(FixedValues);
				foreach (KeyValuePair<string, Control> column in Columns)
				{
					if (column.Value.Text.Length > 0)
						values[column.Key] = column.Value.Text;
				}
				return new UploadItem
				{
					Path = path,
					Name = SharePoint.UploadItem.GetValidName(Name.Text, true),
					DeleteOnCompletion = deleteOnCompletion,
					DestinationFolder = owner.destinationFolder,
					SiteConfiguration = owner.siteConfiguration,
					ColumnValues = values,
					Destination = owner.destinationFolder.Name
				};
			}
		}
	}
}
