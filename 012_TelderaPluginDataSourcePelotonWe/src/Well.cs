/*
 * Serializable well record of an ID, an IDA and a name, ordered by IDA without regard to case; ID
 * and Name play no part in the ordering.
 */
using System;
using System.Runtime.Serialization;
using Teldera.Utility;

namespace Teldera.Plugin.DataSource.PelotonWellView
{
	[Serializable]
	public class Well : IComparable<Well>, ISerializable
	{
		private readonly String m_id;

		private readonly String m_ida;

		private readonly String m_name;

		public Well(String id, String ida, String name)
		{
			m_id = id;
			m_ida = ida;
			m_name = name;
		}

		/// <summary>
		/// Each field is read in its own try block, so a missing entry leaves just that field null
		/// while the others still load.
		/// </summary>
		protected Well(SerializationInfo info, StreamingContext context)
		{
			try
			{
				m_id = info.GetString("m_id");
			}
			catch (Exception ex)
			{
				// when data store created in a previous version
			}

			try
			{
				m_ida = info.GetString("m_ida");
			}
			catch (Exception ex)
			{
				// when data store created in a previous version
			}

			try
			{
				m_name = info.GetString("m_name");
			}
			catch (Exception ex)
			{
				// when data store created in a previous version
			}
		}

		public String ID
		{
			get { return m_id; }
		}

		public String IDA
		{
			get { return m_ida; }
		}

		public String Name
		{
			get { return m_name; }
		}

		/// <summary>
		/// The keys written here must match those read by the deserialising constructor.
		/// </summary>
		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("m_id", m_id);
			info.AddValue("m_ida", m_ida);
			info.AddValue("m_name", m_name);
		}

		public int CompareTo(Well other)
		{
			return String.Compare(IDA, other.IDA, ignoreCase: true);
		}
	}
}
