using System;
using Teldera.Utility;

namespace Teldera.UI.Controls {
	/// <summary>
	/// Represents an item in the <see cref="AutoCompleteCombo"/>.
	/// </summary>
	[Serializable]
	public class AutoCompleteChoice {
		#region Private Fields
		/// <summary>
		/// The value to be displayed.
		/// </summary>
		private readonly String displayText;

		/// <summary>
		/// The underlying data.
		/// </summary>
		private readonly Object choiceObject;
		#endregion

		/// <summary>
		/// Initializes a new instance of the <see cref="AutoCompleteChoice"/> class.
		/// </summary>
		/// <param name="displayText">The value to be displayed in the <see cref="AutoCompleteCombo"/>.</param>
		/// <exception cref="ArgumentNullException">
		/// <para><paramref name="displayText"/> is null.</para>
		/// </exception>
		public AutoCompleteChoice(String displayText) {
			// Display text must be neither null nor empty. This overload leaves ChoiceObject null,
			// and the other overload rejects null data, so a null ChoiceObject always means no
			// data was supplied.
			ArgumentValidator.ValidateNotNullAndEmpty(displayText, "displayText");

			this.displayText = displayText;
			this.choiceObject = null;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="AutoCompleteChoice"/> class.
		/// </summary>
		/// <param name="displayText">The value to be displayed in the <see cref="AutoCompleteCombo"/>.</param>
		/// <param name="data">An object that represents the underlying data.</param>
		/// <exception cref="ArgumentNullException">
		/// <para><paramref name="data"/> is null.</para>
		/// <para>-or</para>
		/// <para><paramref name="displayText"/> is null.</para>
		/// </exception>
		public AutoCompleteChoice(String displayText, Object data) {
			ArgumentValidator.ValidateNotNullAndEmpty(displayText, "displayText");
			// Both fields are readonly, so a choice cannot change after construction. The data
			// reference is kept as given.
			ArgumentValidator.ValidateNotNull(data, "data");

			this.displayText = displayText;
			this.choiceObject = data;
		}

		#region Public Properties
		/// <summary>
		/// Gets the display text of the <see cref="AutoCompleteChoice"/>.
		/// The <see cref="DisplayText"/> property returns the display text
		/// that the <see cref="AutoCompleteCombo"/> control identifies the 
		/// <see cref="AutoCompleteChoice"/> as.
		/// </summary>
		public String DisplayText {
			get { return this.displayText; }
		}

		/// <summary>
		/// Gets an object that represents the underlying data of the
		/// <see cref="AutoCompleteChoice"/>.
		/// </summary>
		public Object ChoiceObject {
			get { return this.choiceObject; }
		}
		#endregion
	}
}
