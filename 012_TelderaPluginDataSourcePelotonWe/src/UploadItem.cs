/*
 * Upload item carrying target well IDs, a date, an extension, an attachment type and whether its
 * local file may be deleted; apart from WellIds these are plain stored values.
 */
using System;
using System.Collections.Generic;
using Teldera.Utility;
using Teldera.Plugin.Uploader;
using NotSupportedException = System.NotSupportedException;

namespace Teldera.Plugin.DataSource.PelotonWellView
{
	public class UploadItem : BaseUploadItem
	{
		private IList<String> m_wellIds = new List<String>();

		private DateTime m_date;

		private String m_extension;

		private AttachmentType m_type;

		private bool m_canDelete;

	    public UploadItem()
	    {
	    }

	    /// <summary>
	    /// Both the getter and the setter copy the list, so callers can't change the stored IDs
	    /// through a returned or passed list; the setter validates its value first.
	    /// </summary>
	    public IList<String> WellIds
		{
			get { return new List<String>(m_wellIds); }
			set
			{
				ArgumentValidator.ValidateListStrings(value, "value");

				m_wellIds = new List<String>(value);
			}
		}

		public DateTime Date
		{
			get { return m_date; }
			set { m_date = value; }
		}

		public String Extension
		{
			get { return m_extension; }
			set { m_extension = value; }
		}

		public AttachmentType Type
		{
			get { return m_type; }
			set { m_type = value; }
		}

		public bool CanDelete
		{
			get { return m_canDelete; }
			set { m_canDelete = value; }
		}
	}
}
