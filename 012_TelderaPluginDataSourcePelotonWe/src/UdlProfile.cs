/*
 * A serializable holder for a name, description and library field link, all plain strings that
 * stay null until set.
 */
using System;

namespace Teldera.Plugin.DataSource.PelotonWellView
{
	[Serializable]
	public class UdlProfile
	{
		private string name;
		private string description;
		private string libraryFieldLink;

		public UdlProfile()
		{
		}

		public string Name
		{
			get
			{
				return name;
			}
			set
			{
				name = value;
			}
		}

		public string Description
		{
			get
			{
				return description;
			}
			set
			{
				description = value;
			}
		}

		public string LibraryFieldLink
		{
			get
			{
				return libraryFieldLink;
			}
			set
			{
				libraryFieldLink = value;
			}
		}
	}
}
