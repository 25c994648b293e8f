/*
 * Holds one immutable rule tying a file extension to a property name and a column name. The
 * constructor rejects null or empty values, so all three are always set. WILDCARD_EXTENSION gives
 * the asterisk as a public constant.
 */
using Teldera.Utility;
using Teldera.Entities;

namespace Teldera.Plugin.DataSource.SharePoint {
	public class UploadPropertyRule {
		public const string WILDCARD_EXTENSION = "*";
		private readonly string extension;
		private readonly string property;
		private readonly string column;

		public UploadPropertyRule(string extension, string property, string column) {
			ArgumentValidator.ValidateNotNullAndEmpty(extension, "extension");
			ArgumentValidator.ValidateNotNullAndEmpty(property, "property");
			ArgumentValidator.ValidateNotNullAndEmpty(column, "column");
			this.extension = extension;
			this.property = property;
			this.column = column;
		}

		public string Extension {
			get {
				return this.extension;
			}
		}

		public string Property {
			get {
				return this.property;
			}
		}

		public string Column {
			get {
				return this.column;
			}
		}
	}
}
