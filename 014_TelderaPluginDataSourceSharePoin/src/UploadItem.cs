using System;
using System.Collections.Generic;
using System.Text;
using Teldera.Utility;
using Teldera.Plugin.Uploader;
using Teldera.Plugin.DataSource.SharePoint.Configuration;
using Teldera.Plugin.DataSource.SharePoint.API;

namespace Teldera.Plugin.DataSource.SharePoint {
	public class UploadItem : BaseUploadItem {
		private SharePointEntity destinationFolder;
		private SiteConfiguration siteConfiguration;
		private IDictionary<string, string> coloumnValues;

		public UploadItem() {
		}

		public SharePointEntity DestinationFolder {
			get {
				return this.destinationFolder;
			}
			set {
				this.destinationFolder = value;
			}
		}

		public SiteConfiguration SiteConfiguration {
			get {
				return this.siteConfiguration;
			}
			set {
				this.siteConfiguration = value;
			}
		}

		public IDictionary<string, string> ColumnValues {
			get {
				return this.coloumnValues;
			}
			set {
				this.coloumnValues = value;
			}
		}

		/// <summary>Ensures the specified "filename" has a valid name</summary>
		/// <param name="filename">The suggested SharePoint filename</param>
		/// <returns>A valid MOSS filename</returns>
		public static string GetValidName(string filename) {
			return GetValidName(filename, false);
		}

		/// <summary>Ensures the specified "filename" has a valid name</summary>
		/// <param name="filename">The suggested SharePoint filename</param>
		/// <param name="ignoreSuffix">
		/// If true, allows the file/folder name to end with a ".".  This 
		/// is needed for ".doc", ".docx", folders, etc.
		/// </param>
		/// <returns>A valid MOSS filename</returns>
		public static string GetValidName(string filename, bool ignoreSuffix) {
			// A dot is appended only after a non-dot character. This drops leading dots and
			// collapses runs of dots, so "..a..b." becomes "a.b." and then "a.b" once the
			// trailing-dot rule applies.
			ArgumentValidator.ValidateNotNull(filename, "filename");
			// Remove invalid characters
			// Created a list of invalid chars by referring to this document
			// http://office.microsoft.com/en-us/sharepointtechnology/HP102505521033.aspx
			StringBuilder result = new StringBuilder();
			for (int i = 0; i < filename.Length; i++) {
				if (ApplicationConstants.INVALID_FILENAME_CHARS.IndexOf(filename[i]) < 0) {
					if (filename[i] != '.' || (result.Length > 0 && result[result.Length - 1] != '.')) {
						result.Append(filename[i]);
					}
				}
			}

			// SharePoint doesn't support filenames ending in a "." even though names can by reserved by Windows
			if (!ignoreSuffix && (result.Length > 0) && (result[result.Length - 1] == '.')) {
				result.Remove(result.Length - 1, 1);
			}

			// Limit the filename to 100 characters
			if (result.Length > 100) {
				result.Remove(100, result.Length - 100);
			}

			// The result is never empty. A name made only of invalid characters or dots becomes
			// "_".
			if (result.Length == 0) {
				result.Append("_");
			}

			return result.ToString();
		}
	}
}
