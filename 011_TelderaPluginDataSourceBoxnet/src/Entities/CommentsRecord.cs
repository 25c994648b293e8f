/*
 * Holds comment ids and reply lists as a Record, serialized on top of the base Record's data.
 * Replies is keyed by a long id, and each key has its own list of ids.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Teldera.Entities;

namespace Teldera.Plugin.DataSource.Boxnet.Entities
{
	[Serializable]
	public class CommentsRecord : Record
	{
		#region Constructors

		public CommentsRecord()
		{
		}

		public CommentsRecord(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			try
			{
				// Id is stored under "RecentCommentId", not "Id". This key must match the one in
				// GetObjectData, or the value is silently lost.
				Id = info.GetInt64("RecentCommentId");
			}
			catch (SerializationException) { }
			try
			{
				CommentIds = (List<long>)info.GetValue("CommentIds", typeof(List<long>));
			}
			catch (SerializationException) { }
			try
			{
				Replies = (Dictionary<long, List<long>>)info.GetValue("Replies", typeof(Dictionary<long, List<long>>));
			}
			catch (SerializationException) { }
		}

		#endregion Constructors

		#region Public Properties

		public long Id
		{
			get; set;
		}

		/// <summary>
		/// Initializers run before the constructor body, so a key missing during deserialization
		/// leaves these empty collections in place instead of null.
		/// </summary>
		public List<long> CommentIds { get; set; } = new List<long>();

		public Dictionary<long, List<long>> Replies { get; set; } = new Dictionary<long, List<long>>();

		#endregion Public Properties

		#region ISerializable Members

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("RecentCommentId", Id);
			info.AddValue("CommentIds", CommentIds);
			info.AddValue("Replies", Replies);
		}

		#endregion ISerializable Members
	}
}
