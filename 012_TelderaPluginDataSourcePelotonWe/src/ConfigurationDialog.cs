/*
 * Edits a ConfigurationProperties object in a WinForms dialog. The database kind is Oracle by
 * connect string, Access by file, or SQL Server by server and database, alongside library, UDL
 * file and UDL profile settings. Callers load profiles with SetProfiles before assigning the
 * ConfigurationProperties setter, and the getter rebuilds an object from the controls on each
 * read. Checkbox and radio changes run updateUIState for layout, and text edits rerun
 * updateOkButtonState. A ClearDatabaseChoice made before the dialog is shown waits in clearDbwas
 * until OnShown, and UDL edits raise UdlDatabaseParametersChanged.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Collections.Generic;
using Microsoft.Win32;
using System.IO;
using Teldera.UI.Resources;
using Teldera.Utility;

namespace Teldera.Plugin.DataSource.PelotonWellView
{
	/// <summary>
	/// A configuration dialog for viewing and setting the application's configuration.
	/// </summary>
	public class ConfigurationDialog : Form
	{
		#region Events
		/// <summary>
		/// Occurs when the UDL or database parameters change.
		/// </summary>
		public event EventHandler UdlDatabaseParametersChanged;
		#endregion

		#region Properties
		/// <summary>
		/// Gets or sets the current configuration properties.
		/// </summary>
		/// <value>The current configuration properties.</value>
		public ConfigurationProperties ConfigurationProperties
		{
			get
			{
				// A new object is built on every read, so changes to the returned instance do not
				// reach the controls.
				ConfigurationProperties ret = new ConfigurationProperties();
				ret.ConnectionParameters = new ConnectionParameters();
				// When no radio button is checked, as after ClearDatabaseChoice, the type falls
				// through to SqlServer.
				ret.ConnectionParameters.ConnectionType = radAccessDb.Checked ? ConnectionType.Access : 
					(radOracleDb.Checked ? ConnectionType.Oracle : ConnectionType.SqlServer);
				// Fields for every database kind are copied whatever type is chosen, so values in
				// hidden panels are kept too.
				ret.ConnectionParameters.ConnectionString = txtOracleConnect.Text;
				ret.ConnectionParameters.SqlServer = txtServerName.Text;
				ret.ConnectionParameters.SqlServerDatabase = txtDatabaseName.Text;
				ret.ConnectionParameters.TrustedConnection = chkTrustedConnection.Checked;
				ret.ConnectionParameters.Filename = txtAccessFile.Text;
				// Credentials are blanked unless Login is on and Trusted Connection is off for SQL Server,
				// which keeps a trusted login from storing a stale username.
				ret.ConnectionParameters.Username = chkLogin.Checked && !(radSqlServer.Checked && chkTrustedConnection.Checked) ? txtUsername.Text : String.Empty;
				ret.ConnectionParameters.Password = chkLogin.Checked && !(radSqlServer.Checked && chkTrustedConnection.Checked) ? txtPassword.Text : String.Empty;
				ret.ConnectionParameters.LibraryFilename = txtLibraryFile.Text;
				ret.ConnectionParameters.LibraryPassword = txtLibraryPassword.Text;
				ret.ConnectionParameters.UdlFilename = txtUdlFile.Text;
				ret.ConnectionParameters.UdlPassword = txtUdlPassword.Text;

				// SelectedItem is null when the list is empty or nothing is selected, so
				// UdlProfile can come back null.
				ret.UdlProfile = (UdlProfile)this.cboUdlProfile.SelectedItem;

				return ret;
			}

			set
			{
				ArgumentValidator.ValidateNotNull(value, "value");

				ConnectionParameters con = value.ConnectionParameters;

				radOracleDb.Checked = con.ConnectionType == ConnectionType.Oracle;
				radAccessDb.Checked = con.ConnectionType == ConnectionType.Access;
				radSqlServer.Checked = con.ConnectionType == ConnectionType.SqlServer;
				txtOracleConnect.Text = con.ConnectionString;
				txtAccessFile.Text = con.Filename;
				txtServerName.Text = con.SqlServer;
				txtDatabaseName.Text = con.SqlServerDatabase;
				txtUsername.Text = con.Username;
				txtPassword.Text = con.Password;
				chkTrustedConnection.Checked = con.TrustedConnection;
				// Login is turned on when any credential is stored or the connection is trusted;
				// empty username and password with TrustedConnection false leave it off, which
				// disables the credential fields.
				chkLogin.Checked = con.Username.Length > 0 || con.Password.Length > 0 || chkTrustedConnection.Checked;
				txtLibraryFile.Text = con.LibraryFilename;
				txtLibraryPassword.Text = con.LibraryPassword;
				txtUdlFile.Text = con.UdlFilename;
				txtUdlPassword.Text = con.UdlPassword;

				// The profile is matched by Name against items already loaded, so SetProfiles must
				// run first; with no match the selection is left as it was.
				if (value.UdlProfile != null)
				{
					for (int i = 0; i < cboUdlProfile.Items.Count; i++)
					{
						if (((UdlProfile)cboUdlProfile.Items[i]).Name == value.UdlProfile.Name)
						{
							cboUdlProfile.SelectedIndex = i;
							break;
						}
					}
				}

				// Assigning properties cancels a ClearDatabaseChoice still waiting for OnShown, so
				// the values just set survive the first display.
				clearDbwas = false;
			}
		}
		#endregion

		#region Constructor
		public ConfigurationDialog()
		{
			InitializeComponent();

			this.Icon = GeneralResources.Teldera;
		}
		#endregion

		#region Methods
		/// <summary>
		/// Sets the UDL profiles.
		/// </summary>
		/// <param name="profiles">The profiles.</param>
		public void SetProfiles(System.Collections.Generic.IEnumerable<UdlProfile> profiles)
		{
			ArgumentValidator.ValidateList(profiles, "profiles");

			// The old selection is remembered so the same profile, matched by Name, is reselected
			// after the rebuild; otherwise the first item is selected.
			UdlProfile selectedProfile = (UdlProfile)cboUdlProfile.SelectedItem;
			int selectedIndex = 0;

			cboUdlProfile.BeginUpdate();
			cboUdlProfile.Items.Clear();
			foreach (UdlProfile profile in profiles)
			{
				cboUdlProfile.Items.Add(profile);

				if (selectedProfile != null && profile.Name == selectedProfile.Name)
				{
					selectedIndex = (cboUdlProfile.Items.Count - 1);
				}
			}
			cboUdlProfile.EndUpdate();

			// With an empty list, selectedIndex 0 is not below Count 0, so no index is set and the
			// combo box stays empty.
			if (selectedIndex < cboUdlProfile.Items.Count)
			{
				cboUdlProfile.SelectedIndex = selectedIndex;
			}

			updateOkButtonState();
		}

		/// <summary>
		/// Clears the database choice for config window.
		/// </summary>
		public void ClearDatabaseChoice()
		{
			// Before the dialog has been shown the clear is only recorded in clearDbwas, and
			// OnShown calls this method again once initialized is set.
			if (initialized)
			{
				// Unchecking all three hides every database panel through updateUIState and keeps
				// OK disabled until a type is picked again.
				radOracleDb.Checked = radAccessDb.Checked = radSqlServer.Checked = false;
			}
			else
			{
				clearDbwas = true;
			}
		}

		/// <summary>
		/// Raises the <see cref="UdlDatabaseParametersChanged"/> event.
		/// </summary>
		/// <param name="e">An <see cref="EventArgs"/> that contains the event data</param>
		protected virtual void OnUdlDatabaseParametersChanged(EventArgs e)
		{
			ArgumentValidator.ValidateNotNull(e, "e");

			if (UdlDatabaseParametersChanged != null)
			{
				UdlDatabaseParametersChanged(this, e);
			}
		}

		/// <summary>
		/// Called when the dialog itself is shown.
		/// Sets the <see cref="initialized"/> flag and applies a pending database choice clear.
		/// </summary>
		/// <param name="e">A <see cref="System.EventArgs"/> that contains the event data.</param>
		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);
			// initialized must be set before the pending clear is replayed, or ClearDatabaseChoice
			// would only set the flag again.
			this.initialized = true;

			if (clearDbwas)
			{
				ClearDatabaseChoice();
			}
		}

		/// <summary>
		/// Updates the enabled/disabled and visible/invisible states.
		/// </summary>
		private void updateUIState()
		{
			// The credential group is shown only for Oracle and SQL Server, so Access has no login
			// options.
			grpDatabaseOptions.Visible = radOracleDb.Checked || radSqlServer.Checked;
			chkTrustedConnection.Visible = radSqlServer.Checked;
			chkTrustedConnection.Enabled = chkLogin.Checked;
			// Username and password are usable when Login is on and no visible Trusted Connection
			// box is checked; Oracle with Login on enables them because the trusted box is hidden
			// for Oracle.
			txtUsername.Enabled = txtPassword.Enabled = chkLogin.Checked && (!chkTrustedConnection.Visible || !chkTrustedConnection.Checked);
			lblPassword.Enabled = lblUsername.Enabled = chkLogin.Checked && (!chkTrustedConnection.Visible || !chkTrustedConnection.Checked);
			pnlOracle.Visible = radOracleDb.Checked;
			pnlAccess.Visible = radAccessDb.Checked;
			pnlSqlServer.Visible = radSqlServer.Checked;
		}

		/// <summary>
		/// Updates the state of the UI.
		/// </summary>
		private void updateUIState(object sender, EventArgs e)
		{
			// Layout runs first because updateOkButtonState reads the Visible states it sets.
			updateUIState();
			updateOkButtonState();
		}

		/// <summary>
		/// Updates the state of the Ok button.
		/// </summary>
		private void updateOkButtonState()
		{
			// Credentials pass when the group is hidden, Login is off, a visible trusted box is
			// checked, or a username is entered; a password is never required.
			bool redCredentalsCheck = !grpDatabaseOptions.Visible || !chkLogin.Checked || (chkTrustedConnection.Visible && chkTrustedConnection.Checked) || txtUsername.Text.Length > 0;

			// Each type needs its own fields; SQL Server with server "S" and an empty database
			// name fails even if the Oracle connect text is filled.
			bool redOkButton = (radOracleDb.Checked && txtOracleConnect.Text.Length > 0) 
				|| (radAccessDb.Checked && txtAccessFile.Text.Length > 0) 
				|| (radSqlServer.Checked && txtDatabaseName.Text.Length > 0 && txtServerName.Text.Length > 0);

			// A library file and at least one UDL profile are required for every database type.
			okButton.Enabled = redOkButton && redCredentalsCheck && txtLibraryFile.Text.Length > 0 && cboUdlProfile.Items.Count > 0;
		}

		/// <summary>
		/// Called when the Access browse button is clicked.
		/// </summary>
		private void btnAccessBrowse_Click(object sender, EventArgs e)
		{
			if (accessFileDialog.ShowDialog(this) == DialogResult.OK)
			{
				this.txtAccessFile.Text = accessFileDialog.FileName;
			}
		}

		/// <summary>
		/// Called when the library browse button is clicked.
		/// Lets the user browse for a new library file.
		/// </summary>
		private void btnBrowse_Click(object sender, EventArgs e)
		{
			if (libraryFileDialog.ShowDialog(this) == DialogResult.OK)
			{
				this.txtLibraryFile.Text = libraryFileDialog.FileName;
			}
		}

		/// <summary>
		/// Called when one of the file textboxes is changed.
		/// </summary>
		private void fileTextBox_TextChanged(object sender, EventArgs e)
		{
			// Shared TextChanged handler for the Oracle connect, Access file, server, database and
			// library boxes.
			updateOkButtonState();
		}

		/// <summary>
		/// Called when the database parameters has changed.
		/// Raises the <see cref="UdlDatabaseParametersChanged"/> event.
		/// </summary>
		private void database_Validating(object sender, CancelEventArgs e)
		{
			// Hooked to the UDL password box, so it fires when focus leaves it; e is never
			// cancelled, so focus always moves on.
			this.OnUdlDatabaseParametersChanged(EventArgs.Empty);
		}

		/// <summary>
		/// Called when the UDL file textbox is changed.
		/// Raises the <see cref="UdlDatabaseParametersChanged"/> event.
		/// </summary>
		private void txtUdlFile_TextChanged(object sender, EventArgs e)
		{
			// Fires on every keystroke in the UDL file box, not only when editing ends.
			this.OnUdlDatabaseParametersChanged(EventArgs.Empty);
		}

		/// <summary>
		/// Called when something in the UDL section has changed.
		/// </summary>
		private void udl_TextChanged(object sender, EventArgs e)
		{
			updateOkButtonState();
		}

		/// <summary>
		/// Called when the UDL browse button is clicked.
		/// Lets the user browse for a new UDL file.
		/// </summary>
		private void btnUdlBrowse_Click(object sender, EventArgs e)
		{
			if (udlFileDialog.ShowDialog(this) == DialogResult.OK)
			{
				// Assigning the text raises txtUdlFile_TextChanged, so listeners hear of a browsed
				// file.
				this.txtUdlFile.Text = udlFileDialog.FileName;
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// InitializeComponent never assigns components; child controls are disposed by
			// base.Dispose through the Controls collection.
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		#endregion

		#region Initialize Component
/// <summary>
/// Required designer variable.
/// </summary>
private IContainer components = null;
private GroupBox grpDb;
private RadioButton radAccessDb;
private RadioButton radOracleDb;
/// <summary>
/// Holds the Login, Trusted Connection, username and password controls, and is hidden for Access.
/// </summary>
private GroupBox grpDatabaseOptions;
private CheckBox chkTrustedConnection;
private Label lblUsername;
private Label lblPassword;
private TextBox txtPassword;
private TextBox txtUsername;
private CheckBox chkLogin;
private Panel pnlOracle;
private Button btnAccessBrowse;
private Label lblAccessFile;
private TextBox txtAccessFile;
private Panel pnlAccess;
private Label lblServerName;
private TextBox txtServerName;
private GroupBox grpFiles;
private Label lblLibraryPassword;
private TextBox txtLibraryPassword;
private Button btnBrowse;
private Label lblLibrary;
private TextBox txtLibraryFile;
/// <summary>
/// Closes the dialog with DialogResult.OK, and its Enabled state is kept by updateOkButtonState.
/// </summary>
private Button okButton;
private Button cancelButton;
private OpenFileDialog accessFileDialog;
private OpenFileDialog udlFileDialog;
private GroupBox grpUdl;
/// <summary>
/// A drop-down list of UdlProfile objects shown by their Name.
/// </summary>
private ComboBox cboUdlProfile;
private Label lblUdlProfile;
private TextBox txtUdlPassword;
private TextBox txtUdlFile;
private Label lblUdlFile;
private Button btnUdlBrowse;
private OpenFileDialog libraryFileDialog;
private RadioButton radSqlServer;
private Label lblDatabase;
private Panel pnlSqlServer;
private TextBox txtDatabaseName;
private TextBox txtOracleConnect;
private Label lblOracleConnect;
private Label label1;

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.grpDb = new System.Windows.Forms.GroupBox();
			this.pnlSqlServer = new System.Windows.Forms.Panel();
			this.txtDatabaseName = new System.Windows.Forms.TextBox();
			this.txtServerName = new System.Windows.Forms.TextBox();
			this.lblDatabase = new System.Windows.Forms.Label();
			this.lblServerName = new System.Windows.Forms.Label();
			this.grpDatabaseOptions = new System.Windows.Forms.GroupBox();
			this.chkTrustedConnection = new System.Windows.Forms.CheckBox();
			this.lblUsername = new System.Windows.Forms.Label();
			this.lblPassword = new System.Windows.Forms.Label();
			this.txtPassword = new System.Windows.Forms.TextBox();
			this.txtUsername = new System.Windows.Forms.TextBox();
			this.chkLogin = new System.Windows.Forms.CheckBox();
			this.radSqlServer = new System.Windows.Forms.RadioButton();
			this.radAccessDb = new System.Windows.Forms.RadioButton();
			this.radOracleDb = new System.Windows.Forms.RadioButton();
			this.pnlOracle = new System.Windows.Forms.Panel();
			this.txtOracleConnect = new System.Windows.Forms.TextBox();
			this.lblOracleConnect = new System.Windows.Forms.Label();
			this.pnlAccess = new System.Windows.Forms.Panel();
			this.btnAccessBrowse = new System.Windows.Forms.Button();
			this.lblAccessFile = new System.Windows.Forms.Label();
			this.txtAccessFile = new System.Windows.Forms.TextBox();
			this.grpFiles = new System.Windows.Forms.GroupBox();
			this.txtLibraryPassword = new System.Windows.Forms.TextBox();
			this.lblLibraryPassword = new System.Windows.Forms.Label();
			this.btnBrowse = new System.Windows.Forms.Button();
			this.txtLibraryFile = new System.Windows.Forms.TextBox();
			this.lblLibrary = new System.Windows.Forms.Label();
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.libraryFileDialog = new System.Windows.Forms.OpenFileDialog();
			this.accessFileDialog = new System.Windows.Forms.OpenFileDialog();
			this.grpUdl = new System.Windows.Forms.GroupBox();
			this.cboUdlProfile = new System.Windows.Forms.ComboBox();
			this.label1 = new System.Windows.Forms.Label();
			this.txtUdlPassword = new System.Windows.Forms.TextBox();
			this.txtUdlFile = new System.Windows.Forms.TextBox();
			this.lblUdlProfile = new System.Windows.Forms.Label();
			this.lblUdlFile = new System.Windows.Forms.Label();
			this.btnUdlBrowse = new System.Windows.Forms.Button();
			this.udlFileDialog = new System.Windows.Forms.OpenFileDialog();
			this.grpDb.SuspendLayout();
			this.pnlSqlServer.SuspendLayout();
			this.grpDatabaseOptions.SuspendLayout();
			this.pnlOracle.SuspendLayout();
			this.pnlAccess.SuspendLayout();
			this.grpFiles.SuspendLayout();
			this.grpUdl.SuspendLayout();
			this.SuspendLayout();
			// 
			// grpDb
			// 
			this.grpDb.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.grpDb.Controls.Add(this.pnlSqlServer);
			this.grpDb.Controls.Add(this.grpDatabaseOptions);
			this.grpDb.Controls.Add(this.radSqlServer);
			this.grpDb.Controls.Add(this.radAccessDb);
			this.grpDb.Controls.Add(this.radOracleDb);
			this.grpDb.Controls.Add(this.pnlOracle);
			this.grpDb.Controls.Add(this.pnlAccess);
			this.grpDb.Location = new System.Drawing.Point(12, 12);
			this.grpDb.Name = "grpDb";
			this.grpDb.Size = new System.Drawing.Size(444, 197);
			this.grpDb.TabIndex = 0;
			this.grpDb.TabStop = false;
			this.grpDb.Text = "Database";
			// 
			// pnlSqlServer
			// 
			this.pnlSqlServer.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.pnlSqlServer.Controls.Add(this.txtDatabaseName);
			this.pnlSqlServer.Controls.Add(this.txtServerName);
			this.pnlSqlServer.Controls.Add(this.lblDatabase);
			this.pnlSqlServer.Controls.Add(this.lblServerName);
			this.pnlSqlServer.Location = new System.Drawing.Point(7, 43);
			this.pnlSqlServer.Name = "pnlSqlServer";
			this.pnlSqlServer.Size = new System.Drawing.Size(431, 48);
			this.pnlSqlServer.TabIndex = 4;
			this.pnlSqlServer.Visible = false;
			// 
			// txtDatabaseName
			// 
			this.txtDatabaseName.Location = new System.Drawing.Point(79, 26);
			this.txtDatabaseName.Name = "txtDatabaseName";
			this.txtDatabaseName.Size = new System.Drawing.Size(345, 20);
			this.txtDatabaseName.TabIndex = 3;
			this.txtDatabaseName.TextChanged += new System.EventHandler(this.fileTextBox_TextChanged);
			// 
			// txtServerName
			// 
			this.txtServerName.Location = new System.Drawing.Point(79, 4);
			this.txtServerName.Name = "txtServerName";
			this.txtServerName.Size = new System.Drawing.Size(345, 20);
			this.txtServerName.TabIndex = 1;
			this.txtServerName.TextChanged += new System.EventHandler(this.fileTextBox_TextChanged);
			// 
			// lblDatabase
			// 
			this.lblDatabase.AutoSize = true;
			this.lblDatabase.Location = new System.Drawing.Point(4, 29);
			this.lblDatabase.Name = "lblDatabase";
			this.lblDatabase.Size = new System.Drawing.Size(53, 13);
			this.lblDatabase.TabIndex = 2;
			this.lblDatabase.Text = "Database";
			// 
			// lblServerName
			// 
			this.lblServerName.AutoSize = true;
			this.lblServerName.Location = new System.Drawing.Point(4, 7);
			this.lblServerName.Name = "lblServerName";
			this.lblServerName.Size = new System.Drawing.Size(38, 13);
			this.lblServerName.TabIndex = 0;
			this.lblServerName.Text = "Server Name";
			// 
			// grpDatabaseOptions
			// 
			this.grpDatabaseOptions.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.grpDatabaseOptions.Controls.Add(this.chkTrustedConnection);
			this.grpDatabaseOptions.Controls.Add(this.lblUsername);
			this.grpDatabaseOptions.Controls.Add(this.lblPassword);
			this.grpDatabaseOptions.Controls.Add(this.txtPassword);
			this.grpDatabaseOptions.Controls.Add(this.txtUsername);
			this.grpDatabaseOptions.Controls.Add(this.chkLogin);
			this.grpDatabaseOptions.Location = new System.Drawing.Point(7, 95);
			this.grpDatabaseOptions.Name = "grpDatabaseOptions";
			this.grpDatabaseOptions.Size = new System.Drawing.Size(431, 96);
			this.grpDatabaseOptions.TabIndex = 5;
			this.grpDatabaseOptions.TabStop = false;
			// 
			// chkTrustedConnection
			// 
			this.chkTrustedConnection.AutoSize = true;
			this.chkTrustedConnection.Location = new System.Drawing.Point(11, 19);
			this.chkTrustedConnection.Name = "chkTrustedConnection";
			this.chkTrustedConnection.Size = new System.Drawing.Size(119, 17);
			this.chkTrustedConnection.TabIndex = 1;
			this.chkTrustedConnection.Text = "Trusted Connection";
			this.chkTrustedConnection.UseVisualStyleBackColor = true;
			this.chkTrustedConnection.CheckedChanged += new System.EventHandler(this.updateUIState);
			// 
			// lblUsername
			// 
			this.lblUsername.AutoSize = true;
			this.lblUsername.Location = new System.Drawing.Point(8, 73);
			this.lblUsername.Name = "lblUsername";
			this.lblUsername.Size = new System.Drawing.Size(53, 13);
			this.lblUsername.TabIndex = 4;
			this.lblUsername.Text = "Password";
			// 
			// lblPassword
			// 
			this.lblPassword.AutoSize = true;
			this.lblPassword.Location = new System.Drawing.Point(6, 50);
			this.lblPassword.Name = "lblPassword";
			this.lblPassword.Size = new System.Drawing.Size(55, 13);
			this.lblPassword.TabIndex = 2;
			this.lblPassword.Text = "Username";
			// 
			// txtPassword
			// 
			this.txtPassword.Location = new System.Drawing.Point(79, 70);
			this.txtPassword.Name = "txtPassword";
			this.txtPassword.Size = new System.Drawing.Size(345, 20);
			this.txtPassword.TabIndex = 5;
			this.txtPassword.UseSystemPasswordChar = true;
			// 
			// txtUsername
			// 
			this.txtUsername.Location = new System.Drawing.Point(79, 47);
			this.txtUsername.Name = "txtUsername";
			this.txtUsername.Size = new System.Drawing.Size(345, 20);
			this.txtUsername.TabIndex = 3;
			this.txtUsername.TextChanged += new System.EventHandler(this.udl_TextChanged);
			// 
			// chkLogin
			// 
			this.chkLogin.AutoSize = true;
			this.chkLogin.Location = new System.Drawing.Point(6, 0);
			this.chkLogin.Name = "chkLogin";
			this.chkLogin.Size = new System.Drawing.Size(56, 17);
			this.chkLogin.TabIndex = 0;
			this.chkLogin.Text = "Login";
			this.chkLogin.UseVisualStyleBackColor = true;
			this.chkLogin.CheckedChanged += new System.EventHandler(this.updateUIState);
			// 
			// radSqlServer
			// 
			this.radSqlServer.AutoSize = true;
			this.radSqlServer.Location = new System.Drawing.Point(161, 20);
			this.radSqlServer.Name = "radSqlServer";
			this.radSqlServer.Size = new System.Drawing.Size(80, 17);
			this.radSqlServer.TabIndex = 2;
			this.radSqlServer.TabStop = true;
			this.radSqlServer.Text = "SQL Server";
			this.radSqlServer.UseVisualStyleBackColor = true;
			this.radSqlServer.CheckedChanged += new System.EventHandler(this.updateUIState);
			// 
			// radAccessDb
			// 
			this.radAccessDb.AutoSize = true;
			this.radAccessDb.Location = new System.Drawing.Point(86, 20);
			this.radAccessDb.Name = "radAccessDb";
			this.radAccessDb.Size = new System.Drawing.Size(60, 17);
			this.radAccessDb.TabIndex = 1;
			this.radAccessDb.TabStop = true;
			this.radAccessDb.Text = "Access";
			this.radAccessDb.UseVisualStyleBackColor = true;
			this.radAccessDb.CheckedChanged += new System.EventHandler(this.updateUIState);
			// 
			// radOracleDb
			// 
			this.radOracleDb.AutoSize = true;
			this.radOracleDb.Location = new System.Drawing.Point(7, 20);
			this.radOracleDb.Name = "radOracleDb";
			this.radOracleDb.Size = new System.Drawing.Size(56, 17);
			this.radOracleDb.TabIndex = 0;
			this.radOracleDb.TabStop = true;
			this.radOracleDb.Text = "Oracle";
			this.radOracleDb.UseVisualStyleBackColor = true;
			this.radOracleDb.CheckedChanged += new System.EventHandler(this.updateUIState);
			// 
			// pnlOracle
			// 
			this.pnlOracle.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.pnlOracle.Controls.Add(this.txtOracleConnect);
			this.pnlOracle.Controls.Add(this.lblOracleConnect);
			this.pnlOracle.Location = new System.Drawing.Point(7, 43);
			this.pnlOracle.Name = "pnlOracle";
			this.pnlOracle.Size = new System.Drawing.Size(431, 27);
			this.pnlOracle.TabIndex = 3;
			this.pnlOracle.Visible = false;
			// 
			// txtOracleConnect
			// 
			this.txtOracleConnect.Location = new System.Drawing.Point(79, 4);
			this.txtOracleConnect.Name = "txtOracleConnect";
			this.txtOracleConnect.Size = new System.Drawing.Size(345, 20);
			this.txtOracleConnect.TabIndex = 1;
			this.txtOracleConnect.TextChanged += new System.EventHandler(this.fileTextBox_TextChanged);
			// 
			// lblOracleConnect
			// 
			this.lblOracleConnect.AutoSize = true;
			this.lblOracleConnect.Location = new System.Drawing.Point(4, 7);
			this.lblOracleConnect.Name = "lblOracleConnect";
			this.lblOracleConnect.Size = new System.Drawing.Size(67, 13);
			this.lblOracleConnect.TabIndex = 0;
			this.lblOracleConnect.Text = "Connect";
			// 
			// pnlAccess
			// 
			this.pnlAccess.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.pnlAccess.Controls.Add(this.btnAccessBrowse);
			this.pnlAccess.Controls.Add(this.lblAccessFile);
			this.pnlAccess.Controls.Add(this.txtAccessFile);
			this.pnlAccess.Location = new System.Drawing.Point(7, 43);
			this.pnlAccess.Name = "pnlAccess";
			this.pnlAccess.Size = new System.Drawing.Size(431, 27);
			this.pnlAccess.TabIndex = 2;
			this.pnlAccess.Visible = false;
			// 
			// btnAccessBrowse
			// 
			this.btnAccessBrowse.Location = new System.Drawing.Point(349, 2);
			this.btnAccessBrowse.Name = "btnAccessBrowse";
			this.btnAccessBrowse.Size = new System.Drawing.Size(75, 23);
			this.btnAccessBrowse.TabIndex = 2;
			this.btnAccessBrowse.Text = "&Browse...";
			this.btnAccessBrowse.UseVisualStyleBackColor = true;
			this.btnAccessBrowse.Click += new System.EventHandler(this.btnAccessBrowse_Click);
			// 
			// lblAccessFile
			// 
			this.lblAccessFile.AutoSize = true;
			this.lblAccessFile.Location = new System.Drawing.Point(4, 7);
			this.lblAccessFile.Name = "lblAccessFile";
			this.lblAccessFile.Size = new System.Drawing.Size(49, 13);
			this.lblAccessFile.TabIndex = 0;
			this.lblAccessFile.Text = "Location";
			// 
			// txtAccessFile
			// 
			this.txtAccessFile.Location = new System.Drawing.Point(79, 4);
			this.txtAccessFile.Name = "txtAccessFile";
			this.txtAccessFile.Size = new System.Drawing.Size(264, 20);
			this.txtAccessFile.TabIndex = 1;
			this.txtAccessFile.TextChanged += new System.EventHandler(this.fileTextBox_TextChanged);
			// 
			// grpFiles
			// 
			this.grpFiles.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.grpFiles.Controls.Add(this.txtLibraryPassword);
			this.grpFiles.Controls.Add(this.lblLibraryPassword);
			this.grpFiles.Controls.Add(this.btnBrowse);
			this.grpFiles.Controls.Add(this.txtLibraryFile);
			this.grpFiles.Controls.Add(this.lblLibrary);
			this.grpFiles.Location = new System.Drawing.Point(12, 215);
			this.grpFiles.Name = "grpFiles";
			this.grpFiles.Size = new System.Drawing.Size(444, 69);
			this.grpFiles.TabIndex = 1;
			this.grpFiles.TabStop = false;
			this.grpFiles.Text = "Files";
			// 
			// txtLibraryPassword
			// 
			this.txtLibraryPassword.Location = new System.Drawing.Point(86, 40);
			this.txtLibraryPassword.Name = "txtLibraryPassword";
			this.txtLibraryPassword.Size = new System.Drawing.Size(345, 20);
			this.txtLibraryPassword.TabIndex = 4;
			this.txtLibraryPassword.UseSystemPasswordChar = true;
			// 
			// lblLibraryPassword
			// 
			this.lblLibraryPassword.AutoSize = true;
			this.lblLibraryPassword.Location = new System.Drawing.Point(6, 43);
			this.lblLibraryPassword.Name = "lblLibraryPassword";
			this.lblLibraryPassword.Size = new System.Drawing.Size(53, 13);
			this.lblLibraryPassword.TabIndex = 3;
			this.lblLibraryPassword.Text = "Password";
			// 
			// btnBrowse
			// 
			this.btnBrowse.Location = new System.Drawing.Point(356, 11);
			this.btnBrowse.Name = "btnBrowse";
			this.btnBrowse.Size = new System.Drawing.Size(75, 23);
			this.btnBrowse.TabIndex = 2;
			this.btnBrowse.Text = "&Browse...";
			this.btnBrowse.UseVisualStyleBackColor = true;
			this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
			// 
			// txtLibraryFile
			// 
			this.txtLibraryFile.Location = new System.Drawing.Point(86, 13);
			this.txtLibraryFile.Name = "txtLibraryFile";
			this.txtLibraryFile.Size = new System.Drawing.Size(264, 20);
			this.txtLibraryFile.TabIndex = 1;
			this.txtLibraryFile.TextChanged += new System.EventHandler(this.fileTextBox_TextChanged);
			// 
			// lblLibrary
			// 
			this.lblLibrary.AutoSize = true;
			this.lblLibrary.Location = new System.Drawing.Point(6, 16);
			this.lblLibrary.Name = "lblLibrary";
			this.lblLibrary.Size = new System.Drawing.Size(49, 13);
			this.lblLibrary.TabIndex = 0;
			this.lblLibrary.Text = "Location";
			// 
			// okButton
			// 
			this.okButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.Location = new System.Drawing.Point(162, 403);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(75, 23);
			this.okButton.TabIndex = 3;
			this.okButton.Text = "OK";
			this.okButton.UseVisualStyleBackColor = true;
			// 
			// cancelButton
			// 
			this.cancelButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(243, 403);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.TabIndex = 4;
			this.cancelButton.Text = "Cancel";
			this.cancelButton.UseVisualStyleBackColor = true;
			// 
			// libraryFileDialog
			// 
			this.libraryFileDialog.Filter = "Microsoft Access Database Files|*.mdb|All Files|*.*";
			this.libraryFileDialog.Title = "Locate Access Library";
			// 
			// accessFileDialog
			// 
			this.accessFileDialog.Filter = "Microsoft Access Database Files|*.mdb|All Files|*.*";
			this.accessFileDialog.Title = "Locate Access Database";
			// 
			// grpUdl
			// 
			this.grpUdl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.grpUdl.Controls.Add(this.cboUdlProfile);
			this.grpUdl.Controls.Add(this.label1);
			this.grpUdl.Controls.Add(this.txtUdlPassword);
			this.grpUdl.Controls.Add(this.txtUdlFile);
			this.grpUdl.Controls.Add(this.lblUdlProfile);
			this.grpUdl.Controls.Add(this.lblUdlFile);
			this.grpUdl.Controls.Add(this.btnUdlBrowse);
			this.grpUdl.Location = new System.Drawing.Point(12, 291);
			this.grpUdl.Name = "grpUdl";
			this.grpUdl.Size = new System.Drawing.Size(444, 106);
			this.grpUdl.TabIndex = 2;
			this.grpUdl.TabStop = false;
			this.grpUdl.Text = "UDL File";
			// 
			// cboUdlProfile
			// 
			this.cboUdlProfile.DisplayMember = "Name";
			this.cboUdlProfile.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboUdlProfile.FormattingEnabled = true;
			this.cboUdlProfile.Location = new System.Drawing.Point(86, 72);
			this.cboUdlProfile.Name = "cboUdlProfile";
			this.cboUdlProfile.Size = new System.Drawing.Size(345, 21);
			this.cboUdlProfile.TabIndex = 6;
			this.cboUdlProfile.ValueMember = "Name";
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(6, 75);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(36, 13);
			this.label1.TabIndex = 5;
			this.label1.Text = "Profile";
			// 
			// txtUdlPassword
			// 
			this.txtUdlPassword.Location = new System.Drawing.Point(86, 46);
			this.txtUdlPassword.Name = "txtUdlPassword";
			this.txtUdlPassword.Size = new System.Drawing.Size(345, 20);
			this.txtUdlPassword.TabIndex = 4;
			this.txtUdlPassword.UseSystemPasswordChar = true;
			this.txtUdlPassword.Validating += new System.ComponentModel.CancelEventHandler(this.database_Validating);
			// 
			// txtUdlFile
			// 
			this.txtUdlFile.Location = new System.Drawing.Point(86, 19);
			this.txtUdlFile.Name = "txtUdlFile";
			this.txtUdlFile.Size = new System.Drawing.Size(264, 20);
			this.txtUdlFile.TabIndex = 1;
			this.txtUdlFile.TextChanged += new System.EventHandler(this.txtUdlFile_TextChanged);
			// 
			// lblUdlProfile
			// 
			this.lblUdlProfile.AutoSize = true;
			this.lblUdlProfile.Location = new System.Drawing.Point(6, 49);
			this.lblUdlProfile.Name = "lblUdlProfile";
			this.lblUdlProfile.Size = new System.Drawing.Size(53, 13);
			this.lblUdlProfile.TabIndex = 3;
			this.lblUdlProfile.Text = "Password";
			// 
			// lblUdlFile
			// 
			this.lblUdlFile.AutoSize = true;
			this.lblUdlFile.Location = new System.Drawing.Point(6, 22);
			this.lblUdlFile.Name = "lblUdlFile";
			this.lblUdlFile.Size = new System.Drawing.Size(49, 13);
			this.lblUdlFile.TabIndex = 0;
			this.lblUdlFile.Text = "Location";
			// 
			// btnUdlBrowse
			// 
			this.btnUdlBrowse.Location = new System.Drawing.Point(356, 17);
			this.btnUdlBrowse.Name = "btnUdlBrowse";
			this.btnUdlBrowse.Size = new System.Drawing.Size(75, 23);
			this.btnUdlBrowse.TabIndex = 2;
			this.btnUdlBrowse.Text = "&Browse...";
			this.btnUdlBrowse.UseVisualStyleBackColor = true;
			this.btnUdlBrowse.Click += new System.EventHandler(this.btnUdlBrowse_Click);
			// 
			// udlFileDialog
			// 
			this.udlFileDialog.Filter = "Microsoft Access Database Files|*.mdb|All Files|*.*";
			this.udlFileDialog.Title = "Locate Access Library";
			// 
			// ConfigurationDialog
			// 
			this.AcceptButton = this.okButton;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(468, 435);
			this.Controls.Add(this.grpUdl);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.grpFiles);
			this.Controls.Add(this.grpDb);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.Name = "ConfigurationDialog";
			this.Text = "WellView Configuration";
			this.grpDb.ResumeLayout(false);
			this.grpDb.PerformLayout();
			this.pnlSqlServer.ResumeLayout(false);
			this.pnlSqlServer.PerformLayout();
			this.grpDatabaseOptions.ResumeLayout(false);
			this.grpDatabaseOptions.PerformLayout();
			this.pnlOracle.ResumeLayout(false);
			this.pnlOracle.PerformLayout();
			this.pnlAccess.ResumeLayout(false);
			this.pnlAccess.PerformLayout();
			this.grpFiles.ResumeLayout(false);
			this.grpFiles.PerformLayout();
			this.grpUdl.ResumeLayout(false);
			this.grpUdl.PerformLayout();
			this.ResumeLayout(false);

		}
		#endregion

		#region Private Fields
		#region Database
		/// <summary>
		/// The initialized flag.
		/// </summary>
		private bool initialized = false;

		/// <summary>
		/// Set to true when {@link #clearDatabaseChoice} is called prior
		/// to form initialization completed. Used to clear database choice
		/// once the form has completed initialization.
		/// </summary>
		private bool clearDbwas = false;
		#endregion
		#endregion
	}
}
