/*
 * Edits a SiteConfiguration in a dialog: the constructor or the SiteConfiguration setter fills the
 * fields, text and checkbox changes decide whether OK is enabled, and OK checks the site on a
 * background thread. That thread first tries forms-based login through the authentication service
 * and then the lists service, and falls back to a plain credential call to the lists service.
 * After each failed URL it drops the last path segment and tries again. Results reach the UI
 * thread through Invoke. Cancel shares _cancelling, _listsSvc and _authSvc with the worker so it
 * can stop the loop and abort the proxies.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Threading;
using System.Net;

using Teldera.UI.Controls;
using Teldera.UI.Resources;
using Teldera.Utility;

using Teldera.Plugin.DataSource.SharePoint.SPListsService;
using Teldera.Plugin.DataSource.SharePoint.SPAuthenticationService;

namespace Teldera.Plugin.DataSource.SharePoint.Configuration
{
	/// <summary>
	/// The <see cref="Form"/> used to configure connection with SharePoint site.
	/// </summary>
	public partial class SiteConfigurationForm : Form
	{
		private static readonly log4net.ILog _log = log4net.LogManager.GetLogger(typeof(SiteConfigurationForm));

		private SiteConfiguration _siteConfiguration;
		/// <summary>
		/// Volatile because the UI thread writes it in Cancel while the worker thread reads it in
		/// its retry loop.
		/// </summary>
		private volatile bool _cancelling;
		/// <summary>
		/// Kept in a field, as is _authSvc, so Cancel can abort the proxy the worker is using.
		/// </summary>
		private Lists _listsSvc;

		private Authentication _authSvc;
		/// <summary>
		/// Initializes a new empty instance of the <see cref="SiteConfigurationForm"/> class.
		/// </summary>
		public SiteConfigurationForm()
			: this(null)
		{ }
		/// <summary>
		/// Initializes a new instance of the <see cref="SiteConfigurationForm"/> class 
		/// using default <see cref="SharePoint.Configuration.SiteConfiguration"/> instance to be edited.
		/// </summary>
		public SiteConfigurationForm(SiteConfiguration siteConfiguration)
		{
			InitializeComponent();
			_siteConfiguration = siteConfiguration;
			this.Icon = GeneralResources.Teldera;
			_SPLoader.Image = LoadingIndicatorResources.LoadingIndicator;


			// The checkbox's CheckedChanged handler is wired in the designer and also calls
			// OnControlsInputChanged.
			_text_SiteUrl.TextChanged += new EventHandler(OnControlsInputChanged);
			_text_Username.TextChanged += new EventHandler(OnControlsInputChanged);
			_text_Password.TextChanged += new EventHandler(OnControlsInputChanged);
			// Runs after the handlers are attached, so any text or checkbox value it changes also
			// re-evaluates the OK button.
			InitializeWithConfiguration();
		}


		/// <summary>
		/// Gets or sets the 
		/// <see cref="SharePoint.Configuration.SiteConfiguration"/> 
		/// instance edited by the form. 
		/// </summary>
		public SiteConfiguration SiteConfiguration
		{
			get
			{
				return _siteConfiguration;
			}
			set
			{
				_siteConfiguration = value;
				InitializeWithConfiguration();
			}
		}

		private void InitializeWithConfiguration()
		{
			if (_siteConfiguration != null)
			{
				// When an existing configuration is edited, its URL is locked and only the
				// credentials can change.
				_text_SiteUrl.Enabled = false;
				_button_OK.Enabled = true;
				_text_SiteUrl.Text = _siteConfiguration.SiteUrl;
				_text_Username.Text = _siteConfiguration.Username;
				_text_Password.Text = _siteConfiguration.Password;
				_checkbox_UseWindowsID.Checked = _siteConfiguration.UseWindowsID;
				_cancelling = false;
			}
			else
			{
				_text_SiteUrl.Enabled = true;
				_button_OK.Enabled = false;
				_text_SiteUrl.Text = string.Empty;
				_text_Username.Text = string.Empty;
				_text_Password.Text = string.Empty;
				// Windows identity is the default for a new site, so the designer handler disables
				// the username and password boxes when this changes the checkbox.
				_checkbox_UseWindowsID.Checked = true;
				_cancelling = false;
			}
		}
		private void OnControlsInputChanged(object sender, EventArgs e)
		{
			// A URL is always required. A username is required only when Windows identity is off,
			// and the password may be empty.
			if (StringUtility.IsNullOrEmpty(_text_SiteUrl.Text) || (StringUtility.IsNullOrEmpty(_text_Username.Text) && !_checkbox_UseWindowsID.Checked))
			{
				_button_OK.Enabled = false;
			}
			else
			{
				_button_OK.Enabled = true;
			}
		}

		#region _button_OK_Click
		private void _button_OK_Click(object sender, EventArgs e)
		{
			// The text is escaped first, so characters such as spaces do not fail the well-formed
			// check.
			if (!Uri.IsWellFormedUriString(Uri.EscapeUriString(_text_SiteUrl.Text), UriKind.Absolute))
			{
				MessageBox.Show(this, "Invalid URL specified.", "Configuration Error.", MessageBoxButtons.OK, MessageBoxIcon.Error);
				_button_OK.Enabled = false;
				return;
			}
			_groupbox_ConfigurationSite.Enabled = false;
			_groupbox_Credentials.Enabled = false;

			_box_SPLoader.Visible = true;
			_button_OK.Enabled = false;
			_text_SiteUrl.Text = _text_SiteUrl.Text.Trim().Replace("\\", "/");

			while (_text_SiteUrl.Text.EndsWith("/") || _text_SiteUrl.Text.EndsWith("\\"))
				_text_SiteUrl.Text = _text_SiteUrl.Text.Substring(0, _text_SiteUrl.Text.Length - 1);

			var username = _text_Username.Text;
			var password = _text_Password.Text;
			var siteUrl = _text_SiteUrl.Text;
			if (siteUrl.ToLower().EndsWith("/allitems.aspx"))
			{
				var temp = siteUrl.Substring(0, siteUrl.LastIndexOf("/"));
				if (Uri.IsWellFormedUriString(Uri.EscapeUriString(temp), UriKind.Absolute))
					siteUrl = temp;
			}


			_listsSvc = new Lists();
			_listsSvc.PreAuthenticate = true;
			if (_checkbox_UseWindowsID.Checked)
			{
				_listsSvc.Credentials = CredentialCache.DefaultCredentials;
			}
			else
			{
				_listsSvc.Credentials = new NetworkCredential(username, password);
			}

			_authSvc = new Authentication();
			_cancelling = false;

			// The worker uses only the captured locals username, password and siteUrl, not the UI
			// controls.
			var backgroundThread = new Thread(delegate()
			{
				bool success = false;
				bool isUseFBA = false;
				bool passwordIncorrect = false;
				Exception error = null;

				while (!_cancelling)
				{
					_log.DebugFormat("Connecting to {0}", siteUrl);
					try
					{
						_authSvc.Url = string.Format("{0}/_vti_bin/authentication.asmx", siteUrl);
						_authSvc.CookieContainer = new CookieContainer();
						// Forms-based login. On NoError, the auth cookie named by lr.CookieName is
						// copied into the lists proxy, and the attempt counts as FBA only if
						// GetListCollection returns non-null.
						LoginResult lr = _authSvc.Login(username, password);

						if (lr.ErrorCode == LoginErrorCode.NoError)
						{
							_listsSvc.Url = string.Format("{0}/_vti_bin/lists.asmx", siteUrl);
							_listsSvc.CookieContainer = new CookieContainer();

							Cookie cookie = new Cookie();
							CookieCollection authCookieCollection = _authSvc.CookieContainer.GetCookies(new Uri(_authSvc.Url));
							cookie = authCookieCollection[lr.CookieName];

							_listsSvc.CookieContainer.Add(cookie ?? new Cookie());

							if (_listsSvc.GetListCollection() != null)
							{
								isUseFBA = true;
								success = true;
							}
						}
						else
						{
							if (lr.ErrorCode == LoginErrorCode.PasswordNotMatch)
							{
								success = false;
								isUseFBA = false;
								passwordIncorrect = true;
							}
						}
					}
					catch (Exception ex)
					{
						success = false;
						passwordIncorrect = false;
						error = ex;
					}

					try
					{
						// Fallback to the proxy's credentials with no cookies. It also runs after
						// the login threw.
						if (!success)
						{
							_listsSvc.Url = string.Format("{0}/_vti_bin/lists.asmx", siteUrl);
							_listsSvc.CookieContainer = null;
							success = (_listsSvc.GetListCollection() != null);
						}
					}
					catch (Exception ex)
					{
						success = false;
						error = ex;
					}

					if (success)
						break;

					var temp = siteUrl.Substring(0, siteUrl.LastIndexOf("/"));
					if (!Uri.IsWellFormedUriString(Uri.EscapeUriString(temp), UriKind.Absolute))
						break;

					siteUrl = temp;
				}

				// After a cancel the worker returns without touching the UI.
				if (_cancelling)
				{
					return;
				}

				// Controls may only be changed on the UI thread, so the outcome is applied through
				// Invoke.
				this.Invoke(new EventHandler(delegate(object s, EventArgs args)
				{
					if (success)
					{
						_groupbox_ConfigurationSite.Enabled = true;
						_groupbox_Credentials.Enabled = true;
						_box_SPLoader.Visible = false;
						_button_OK.Enabled = true;

						if (_siteConfiguration == null)
							_siteConfiguration = new SiteConfiguration();

						// Stores the URL that actually answered, lowercased. It may be a parent of
						// the URL the user typed.
						_siteConfiguration.SiteUrl = siteUrl.ToLower();
						_siteConfiguration.HideSubSites = false;
						_siteConfiguration.UseWindowsID = _checkbox_UseWindowsID.Checked;
						_siteConfiguration.UseFBA = isUseFBA;

						// With Windows identity on, the username and password already held by the
						// configuration are left as they were.
						if (!_siteConfiguration.UseWindowsID)
						{
							_siteConfiguration.Username = username;
							_siteConfiguration.Password = password;
						}
						_log.DebugFormat("Connection to {0} succeeded. UseFBA={1}", siteUrl, _siteConfiguration.UseFBA);
						DialogResult = DialogResult.OK;
					}
					else
					{
						_groupbox_ConfigurationSite.Enabled = true;
						_groupbox_Credentials.Enabled = true;
						_box_SPLoader.Visible = false;
						_button_OK.Enabled = true;

						if (passwordIncorrect)
						{
							MessageBox.Show(this, "Cannot connect to SharePoint site." + Environment.NewLine + "Username or password incorrect.", "Configuration Error.", MessageBoxButtons.OK, MessageBoxIcon.Error);
						}
						else
						{
							if (error != null)
							{
								MessageBox.Show(this, "Cannot connect to SharePoint site." + Environment.NewLine + error.Message, "Configuration Error.", MessageBoxButtons.OK, MessageBoxIcon.Error);
								_log.Error("Cannot connect to site: " + _text_SiteUrl.Text, error);
							}
						}
					}
				}));
			});
			backgroundThread.Start();
		}
		#endregion

		private void _button_Cancel_Click(object sender, EventArgs e)
		{
			// The worker reads this flag. It finishes its current attempt, then stops retrying and
			// skips the UI update.
			this._cancelling = true;
			_groupbox_ConfigurationSite.Enabled = true;
			_groupbox_Credentials.Enabled = true;
			_box_SPLoader.Visible = false;
			_button_OK.Enabled = false;
			_checkbox_UseWindowsID.Checked = false;
			if (_listsSvc != null)
			{
				// CancelAsync and Abort each have their own try, so an exception from one does not
				// prevent the other.
				try
				{
					_listsSvc.CancelAsync(null);
				}
				catch { }

				try
				{
					_listsSvc.Abort();
				}
				catch { }
			}

			if (_authSvc != null)
			{
				try
				{
					_authSvc.CancelAsync(null);
				}
				catch (Exception) { }

				try
				{
					_authSvc.Abort();
				}
				catch (Exception) { };
			}
		}
	}
}
