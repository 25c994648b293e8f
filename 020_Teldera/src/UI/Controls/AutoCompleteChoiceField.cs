using System;

namespace Teldera.UI.Controls {
	/// <summary>
	/// Represents a field inside an <see cref="AutoCompleteChoice"/>. 
	/// </summary>
	[Serializable]
	public class AutoCompleteChoiceField {
		#region Private Fields
		/// <summary>
		/// Name of the field.
		/// </summary>
		private String fieldName;

		/// <summary>
		/// Text of the field.
		/// </summary>
		private String fieldText;
		#endregion

		#region Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="AutoCompleteChoiceField"/> class.
		/// </summary>
		public AutoCompleteChoiceField() {
		}
		#endregion

		#region Public Properties
		/// <summary>
		/// Gets or sets the name of the <see cref="AutoCompleteChoiceField"/>.
		/// </summary>
		public String FieldName {
			// A null name is stored as null but read back as an empty string, so readers cannot
			// tell null from empty and never receive null.
			get { return this.fieldName == null ? String.Empty : this.fieldName; }
			set { this.fieldName = value; }
		}

		/// <summary>
		/// Gets or sets the text of the <see cref="AutoCompleteChoiceField"/>.
		/// </summary>
		public String FieldText {
			// Same rule as FieldName: null reads back as an empty string.
			get { return this.fieldText == null ? String.Empty : this.fieldText; }
			set { this.fieldText = value; }
		}

		/// <summary>
		/// Gets or sets the required width for the <see cref="FieldName"/>
		/// of the <see cref="AutoCompleteChoiceField"/>.
		/// </summary>
		public Int32 FieldNameWidth {
			// Both widths default to 0 and are not validated, so any Int32, including a negative
			// one, is accepted.
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the required width for the <see cref="FieldText"/>
		/// of the <see cref="AutoCompleteChoiceField"/>.
		/// </summary>
		public Int32 FieldTextWidth {
			get;
			set;
		}
		#endregion
	}
}
