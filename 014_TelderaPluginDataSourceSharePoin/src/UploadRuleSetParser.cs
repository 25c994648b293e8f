using System;
using System.Collections.Generic;
using System.Xml;

namespace Teldera.Plugin.DataSource.SharePoint
{
	/// <summary>
	/// Reads the upload rule sets of PluginRuleSet.xml:
	/// &lt;RuleSets&gt;&lt;RuleSet Site="site title" Library="library title"&gt;
	///   &lt;Column Name="Title" Type="Text|Choice|Number|DateTime" Modifiable="true"&gt;&lt;Value&gt;choice&lt;/Value&gt;...&lt;/Column&gt;
	///   &lt;Rule Extension=".msg|*" Property="Name|Subject|Sender" Column="Title"/&gt;
	/// &lt;/RuleSet&gt;&lt;/RuleSets&gt;
	/// </summary>
	public static class UploadRuleSetParser
	{
		public static IList<UploadRuleSet> ParseXml(XmlNode ruleSetsNode)
		{
			IList<UploadRuleSet> ruleSets = new List<UploadRuleSet>();
			// A null node yields an empty list rather than an error.
			if (ruleSetsNode == null)
				return ruleSets;
			foreach (XmlElement set in ruleSetsNode.SelectNodes("RuleSet"))
			{
				IList<UploadPropertyRule> rules = new List<UploadPropertyRule>();
				IDictionary<string, ColumnType> columnTypes = new Dictionary<string, ColumnType>();
				IList<string> modifiableColumns = new List<string>();
				IDictionary<string, List<string>> columnValues = new Dictionary<string, List<string>>();
				foreach (XmlElement column in set.SelectNodes("Column"))
				{
					string name = column.GetAttribute("Name");
					if (column.HasAttribute("Type"))
						columnTypes[name] = (ColumnType)Enum.Parse(typeof(ColumnType), column.GetAttribute("Type"), true);
					// Only "true", in any case, marks a column modifiable. A repeated column name
					// is added again.
					if (string.Equals(column.GetAttribute("Modifiable"), "true", StringComparison.OrdinalIgnoreCase))
						modifiableColumns.Add(name);
					List<string> values = new List<string>();
					foreach (XmlNode value in column.SelectNodes("Value"))
						values.Add(value.InnerText);
					// Columns without Value elements get no entry in the value map.
					if (values.Count > 0)
						columnValues[name] = values;
				}
				foreach (XmlElement rule in set.SelectNodes("Rule"))
					rules.Add(new UploadPropertyRule(rule.GetAttribute("Extension"), rule.GetAttribute("Property"), rule.GetAttribute("Column")));
				ruleSets.Add(new UploadRuleSet(set.GetAttribute("Site"), set.GetAttribute("Library"), rules, columnTypes, modifiableColumns, columnValues));
			}
			return ruleSets;
		}
	}
}
