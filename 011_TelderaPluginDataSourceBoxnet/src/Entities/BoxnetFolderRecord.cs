/*
 * Holds one folder as a Record: an email, the folder id, the BoxnetFolder itself, child ids and
 * the parent id. It serializes these after the base Record's own data. GetObjectData and the
 * deserializing constructor must use matching keys. Each value is read in its own try, so an
 * absent entry leaves just that property at its default while the rest still load.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Teldera.Entities;
using Teldera.Plugin.DataSource.Boxnet.Api;

namespace Teldera.Plugin.DataSource.Boxnet.Entities
{
	[Serializable]
	public class BoxnetFolderRecord : Record
	{
		#region Constructors

		public BoxnetFolderRecord()
		{
		}

		public BoxnetFolderRecord(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			try
			{
				Email = info.GetString("Email");
			}
			catch { }
			try
			{
				Id = info.GetInt64("Id");
			}
			catch (Exception) { }
			try
			{
				Folder = (BoxnetFolder)info.GetValue("Folder", typeof(BoxnetFolder));
			}
			catch (Exception) { }
			// Unlike its neighbours, this read catches only SerializationException, which is what
			// a missing key raises, so other exceptions propagate.
			try
			{
				ChildIds = (List<long>)info.GetValue("ChildIds", typeof(List<long>));
			}
			catch (SerializationException) { }
			try
			{
				ParentId = info.GetInt64("ParentId");
			}
			catch (Exception) { }
		}

		#endregion Constructors

		#region Public Properties

		public string Email
		{
			get; set;
		}

		public long Id
		{
			get; set;
		}

		public BoxnetFolder Folder
		{
			get; set;
		}

		public List<long> ChildIds
		{
			get; set;
		}

		public long ParentId
		{
			get; set;
		}

		public override string[] SearchableFields
		{
			get
			{
				// Only Email is offered for search; a null Email gives a one-element array holding
				// null.
				return new[] { Email };
			}
		}

		#endregion Public Properties

		#region ISerializable Members

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("Email", Email);
			info.AddValue("Id", Id);
			info.AddValue("Folder", Folder);
			info.AddValue("ChildIds", ChildIds);
			info.AddValue("ParentId", ParentId);
		}

		#endregion ISerializable Members
	}
}
