/*
 * Registry of wells keyed by generated tag names, with a reverse map from well ID to tag name;
 * every read and write takes the same lock, and the list getters return copies. AddWell derives a
 * tag name from the well's IDA and a per-IDA counter, and UpdateTagName renames an entry in both
 * maps. Only the two maps are serialized.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Wintellect.PowerCollections;
using Teldera.Utility;

namespace Teldera.Plugin.DataSource.PelotonWellView
{
	[Serializable]
	public class WellRepository : ISerializable
	{
		/// <summary>
		/// Tag names compare case-insensitively here, while well IDs in the reverse map use the
		/// default case-sensitive string comparison.
		/// </summary>
		private IDictionary<String, Well> m_tagNameWells = new OrderedDictionary<String, Well>(CaseInsensitiveStringComparer.Instance);

		private IDictionary<String, String> m_wellIDTagName = new Dictionary<String, String>(50000);

		/// <summary>
		/// Counts wells added per IDA; it is not serialized and starts empty after deserialisation.
		/// </summary>
		private readonly IDictionary<String, Int32> m_wellIDAIterator = new Dictionary<String, int>(50000);

		private readonly Object m_lock = new Object();

		public WellRepository()
		{
		}

		/// <summary>
		/// Starts from the empty maps created by this(); a map missing from the stream leaves its
		/// empty one in place.
		/// </summary>
		protected WellRepository(SerializationInfo info, StreamingContext context)
			: this()
		{
			try
			{
				m_tagNameWells = (IDictionary<String, Well>)info.GetValue("m_tagNameWells", typeof(IDictionary<String, Well>));
			}
			catch (Exception ex)
			{
				// when data store created in a previous version
			}

			try
			{
				m_wellIDTagName = (IDictionary<String, String>)info.GetValue("m_wellIDTagName", typeof(IDictionary<String, String>));
			}
			catch (Exception ex)
			{
				// when data store created in a previous version
			}
		}
		
		public IList<String> GetAllTagNames()
		{
			List<String> temp;

			lock (m_lock)
			{
				temp = new List<String>(m_tagNameWells.Keys);
			}

			return temp;
		}

		public IList<Well> GetAllWells()
		{
			List<Well> temp;

			lock (m_lock)
			{
				temp = new List<Well>(m_tagNameWells.Values);
			}

			return temp;
		}

		public String AddWell(Well well)
		{
			ArgumentValidator.ValidateNotNull(well, "well");

			String tagName;

			lock (m_lock)
			{
				// For example, the first well with IDA "A1" gets "Well A1" and counter 1, and the
				// second gets "Well A1 2" and counter 2; wells with a null or empty IDA share
				// counter key "" and get tag names "", " 2", " 3".
				tagName = (String.IsNullOrEmpty(well.IDA) ? "" : String.Format("Well {0}", well.IDA));

				String ida = well.IDA ?? String.Empty;
				if (m_wellIDAIterator.ContainsKey(ida))
				{
					tagName = String.Format("{0} {1}",
						tagName,
						m_wellIDAIterator[ida] = m_wellIDAIterator[ida] + 1);
				}
				else
				{
					m_wellIDAIterator[ida] = 1;
				}

				m_tagNameWells[tagName] = well;
				m_wellIDTagName[well.ID] = tagName;
			}

			return tagName;
		}

		public Well GetWellByTagName(String tagName)
		{
			ArgumentValidator.ValidateNotNullAndEmpty(tagName, "tagName");

			Well well;

			lock (m_lock)
			{
				well = m_tagNameWells.ContainsKey(tagName) ? m_tagNameWells[tagName] : null;
			}

			return well;
		}

		public String GetTagNameByWellID(String wellID)
		{
			ArgumentValidator.ValidateNotNullAndEmpty(wellID, "wellID");

			String tagName;

			lock (m_lock)
			{
				tagName = m_wellIDTagName.ContainsKey(wellID) ? m_wellIDTagName[wellID] : null;
			}

			return tagName;
		}

		public void UpdateTagName(String oldTagName, String newTagName)
		{
			ArgumentValidator.ValidateNotNullAndEmpty(oldTagName, "oldTagName");
			ArgumentValidator.ValidateNotNullAndEmpty(newTagName, "newTagName");

			lock (m_lock)
			{
				// An unknown oldTagName leaves both maps unchanged.
				if (m_tagNameWells.ContainsKey(oldTagName))
				{
					Well well = m_tagNameWells[oldTagName];

					m_wellIDTagName.Remove(well.ID);
					m_tagNameWells.Remove(oldTagName);

					m_wellIDTagName[well.ID] = newTagName;
					m_tagNameWells[newTagName] = well;
				}
			}
		}

		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("m_tagNameWells", m_tagNameWells);
			info.AddValue("m_wellIDTagName", m_wellIDTagName);
		}
	}
}
