using System.Windows.Forms;
using Teldera.UI.Resources;

namespace Teldera.Plugin.DataSource.SharePoint.Configuration
{
	/// <summary>
	/// UI used by the user to manage the available SharePoint sites.
	/// </summary>
	public partial class SitesManagementForm : Form
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="SitesManagementForm"/> class.
		/// </summary>
		public SitesManagementForm()
		{
			// This form has no handlers of its own. The buttons and list box are exposed so the
			// owner can attach behaviour. Edit and Delete start disabled.
			InitializeComponent();
			this.Icon = GeneralResources.Teldera;
		}
		/// <summary>
		/// Gets Add site button.
		/// </summary>
		/// <value>The add site button.</value>
		public Button AddSiteButton
		{
			get { return this._button_Add; }
		}

		/// <summary>
		/// Gets Edit site button.
		/// </summary>
		/// <value>The edit site button.</value>
		public Button EditSiteButton
		{
			get { return this._button_Edit; }
		}		
		
		/// <summary>
		/// Gets Delete site button.
		/// </summary>
		/// <value>The delete site button.</value>
		public Button DeleteSiteButton
		{
			get { return this._button_Delete; }
		}
		/// <summary>
		/// Gets the list box of the sites.
		/// </summary>
		/// <value>The sites list box.</value>
		public ListBox SitesListBox
		{
			get
			{
				return this._listbox_Sites;
			}
		}
	}
}
