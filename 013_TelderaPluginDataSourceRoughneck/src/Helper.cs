/*
 * Shared static helpers for service access and item bookkeeping. They build service and page
 * addresses, create and close WCF channel factories, and open item pages through Process.Start.
 * They also write and parse the comma-joined Path and Id fields that tie a stored item to a parent
 * entity and an account. Search queries and display and email text are built on those fields and
 * on cached records. Every address is recomputed on each read from GetBaseServiceUri, so a change
 * to the config file applies to the next factory or link.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Text;
using System.Windows.Forms;

using Teldera.Entities;
using Teldera.Search;
using Teldera.UI.Controls.Custom;
using Teldera.UI.Resources;
using Teldera.Utility;

using Peldetix.Roughneck.Entities;
using Peldetix.Roughneck.WebServices;

using Teldera.Plugin.DataSource.Roughneck.Data;
using Teldera.Plugin.DataSource.Roughneck.UI;

using DataEntity = Teldera.Entities.Item;

namespace Teldera.Plugin.DataSource.Roughneck
{
	public static class Helper
	{
		#region Public Constants

		public const string APPLICATION_KEY = "<APPLICATION_KEY>";

		public const string PLUGIN_NAME = PluginInfo.PLUGIN_NAME;
		public const string APPLICATION_NAME = "Roughneck";
		public const string REAUTHENTICATION_ERROR_MESSAGE = "Your Roughneck sign-in is no longer valid. Please sign in again.";

		public const char FIELD_SEPARATOR = ',';
		public const string WHITE_SPACE = " ";

		/// <summary>
		/// Used as the receive limit of the streamed BasicHttpBinding built in CreateBinding.
		/// </summary>
		public const long MAX_BASIC_RECEIVED_MESSAGE_SIZE = 10067108864L;
		public const int MAX_WS_RECEIVED_MESSAGE_SIZE = 1048576;
		public const int MAX_ARRAY_LENGTH = 1073741824;
		/// <summary>
		/// CreateChannelFactory sets this on each operation's serializer behavior; it is the
		/// largest value an int can hold.
		/// </summary>
		public const int MAX_ITEMS_IN_OBJECT_GRAPH = Int32.MaxValue;

		public const int ATTACHMENT_BUFFER_SIZE = 64 * 1024;

		public const string MODULE_VERSION = "1.3.0";

		/// <summary>
		/// These addresses are built each time they are read, from the config file and the hidden
		/// strings; reading one fails while the hidden strings are unavailable, and only then.
		/// </summary>
		public static string AUTH_SERVICE_URI => GetBaseServiceUri() + 
			a.ab(-387535066);

		public static string LOCATION_SERVICE_URI => GetBaseServiceUri() + 
			a.ab(-387535090);

		public static string ATTACHMENT_SERVICE_URI => GetBaseServiceUri() + 
			a.ab(-387534867);

		public static string EQUIPMENT_SERVICE_URI => GetBaseServiceUri() + 
			a.ab(-387534902);

		public static string WORK_ORDER_SERVICE_URI => GetBaseServiceUri() + 
			a.ab(-387534936);

		/// <summary>
		/// The page formats are built on the service root (scheme, host and, when not the default,
		/// the port) rather than on the base service address. ViewRoughneckItemInBrowser fills them
		/// with the item's LinkId.
		/// </summary>
		private static string PLAN_LOCATION_PAGE_URI_FORMAT
			=> GetServiceRootUri() + 
			a.ab(-387534970);

		private static string PLAN_EQUIPMENT_PAGE_URI_FORMAT
			=> GetServiceRootUri() + 
			a.ab(-387536808);

		private static string WORK_ORDER_PAGE_URI_FORMAT
			=> GetServiceRootUri() + 
			a.ab(-387536650);

		/// <summary>
		/// A new dictionary is built on every read, and GeneratePRNText reads it up to twice per
		/// number. Keys are looked up with the province text lowercased.
		/// </summary>
		private static IDictionary<string, string> PROVINCE_MAPPING => new Dictionary<string, string>
		{
			{ a.ab(-387536757), a.ab(-387536544) },
			{ a.ab(-387536533), a.ab(-387536519) },
			{ a.ab(-387536576), a.ab(-387536555) },
			{ a.ab(-387536548), a.ab(-387536595) },
			{ a.ab(-387536588), a.ab(-387536638) }
		};

		#endregion

		#region Exposed Functions

		/// <summary>
		/// The address comes from the first contract check that T passes, in the order shown. A T
		/// that matches none throws InvalidOperationException before any factory is created. The
		/// object-graph limit is set on each operation that has a
		/// DataContractSerializerOperationBehavior, before Open is called.
		/// </summary>
		public static ChannelFactory<T> CreateChannelFactory<T>()
		{
			// Use appropriate service URI
			string webServiceUri = null;
			if (typeof(IAuthenticationTokenWebService).IsAssignableFrom(typeof(T)))
			{
				webServiceUri = AUTH_SERVICE_URI;
			}
			else if (typeof(ILocationWebService).IsAssignableFrom(typeof(T)))
			{
				webServiceUri = LOCATION_SERVICE_URI;
			}
			else if (typeof(IAttachmentWebService).IsAssignableFrom(typeof(T)))
			{
				webServiceUri = ATTACHMENT_SERVICE_URI;
			}
			else if (typeof(IEquipmentWebService).IsAssignableFrom(typeof(T)))
			{
				webServiceUri = EQUIPMENT_SERVICE_URI;
			}
			else if (typeof(IWorkOrderWebService).IsAssignableFrom(typeof(T)))
			{
				webServiceUri = WORK_ORDER_SERVICE_URI;
			}
			else
			{
				throw new InvalidOperationException(a.ab(-387538173));
			}

			var factory = new ChannelFactory<T>(CreateBinding(), webServiceUri);
			foreach (var operation in factory.Endpoint.Contract.Operations)
			{
				var behavior = operation.Behaviors.Find<System.ServiceModel.Description.DataContractSerializerOperationBehavior>();
				if (behavior != null)
				{
					behavior.MaxItemsInObjectGraph = MAX_ITEMS_IN_OBJECT_GRAPH;
				}
			}

			factory.Open();

			return factory;
		}

		/// <summary>
		/// Counterpart of CreateChannelFactory; DeletingItemDialog calls it in a finally block.
		/// </summary>
		public static void DestroyChannelFactory<T>(ChannelFactory<T> channelFactory)
		{
			channelFactory.Close();
		}

		/// <summary>
		/// Item types other than Location, Equipment and WorkOrder leave uri null, so nothing is
		/// started.
		/// </summary>
		public static void ViewRoughneckItemInBrowser(RoughneckItem item)
		{
			string uri = null;
			if (item.Type == AttachmentParentType.Location)
			{
				uri = String.Format(PLAN_LOCATION_PAGE_URI_FORMAT, item.LinkId);
			}
			else if (item.Type == AttachmentParentType.Equipment)
			{
				uri = String.Format(PLAN_EQUIPMENT_PAGE_URI_FORMAT, item.LinkId);
			}
			else if (item.Type == AttachmentParentType.WorkOrder)
			{
				uri = String.Format(WORK_ORDER_PAGE_URI_FORMAT, item.LinkId);
			}

			if (uri != null)
			{
				Process.Start(uri);
			}
		}

		/// <summary>
		/// Returns the first element, or null for an empty sequence; enumeration stops after one
		/// item.
		/// </summary>
		public static RoughneckViewItem GetFirstRoughneckViewItem(IEnumerable<RoughneckViewItem> items)
		{
			foreach (RoughneckViewItem item in items)
			{
				return item;
			}

			return null;
		}

		public static FileViewItem GetFirstFileViewItem(IEnumerable<FileViewItem> items)
		{
			foreach (FileViewItem item in items)
			{
				return item;
			}

			return null;
		}

		/// <summary>
		/// Path holds "Type,Id" as written by BuildPathFieldValue; for example, "Equipment,42"
		/// gives AttachmentParentType.Equipment here and 42 in ParseParentId. A Path with no comma
		/// makes IndexOf return -1, and Substring(0, -1) then throws. A name that is not an enum
		/// member makes Enum.Parse throw.
		/// </summary>
		public static AttachmentParentType ParseParentType(DataEntity item)
		{
			return (AttachmentParentType) Enum.Parse(typeof(AttachmentParentType),
				item.Path.Substring(0, item.Path.IndexOf(FIELD_SEPARATOR)));
		}

		/// <summary>
		/// Takes everything after the first comma. With no comma, IndexOf + 1 is 0, so the whole
		/// Path goes to Int32.Parse.
		/// </summary>
		public static int ParseParentId(DataEntity item)
		{
			return Int32.Parse(
				item.Path.Substring(item.Path.IndexOf(FIELD_SEPARATOR) + 1));
		}

		/// <summary>
		/// Id holds "account,id" as written by BuildIdFieldValue; for example, "ops,7" gives "ops"
		/// here and 7 in ParseRoughneckItemId. The split is at the first comma.
		/// </summary>
		public static string ParseAccountName(DataEntity item)
		{
			return item.Id.Substring(0, item.Id.IndexOf(FIELD_SEPARATOR));
		}

		public static int ParseRoughneckItemId(DataEntity item)
		{
			return Int32.Parse(
				item.Id.Substring(item.Id.IndexOf(FIELD_SEPARATOR) + 1));
		}

		/// <summary>
		/// Inverse of ParseParentType and ParseParentId.
		/// </summary>
		public static string BuildPathFieldValue(AttachmentParentType parentType, int parentId)
		{
			return String.Join(FIELD_SEPARATOR.ToString(), new[] { parentType.ToString(), parentId.ToString() } );
		}

		public static string BuildIdFieldValue(string accountName, int id)
		{
			return String.Join(FIELD_SEPARATOR.ToString(), new[] { accountName, id.ToString() });
		}

		/// <summary>
		/// An exact match on Path finds the stored items attached to one parent entity.
		/// </summary>
		public static ISearchQuery BuildParentSearchQuery(AttachmentParentType roughneckItemType,
			int roughneckItemId)
		{
			return new SimpleSearchQuery(
				ItemProperty.Path,
				ComparisonType.Equal,
				BuildPathFieldValue(roughneckItemType, roughneckItemId));
		}

		/// <summary>
		/// A prefix match on Id: the escaped account name followed by '%', so "ops" matches an Id
		/// of "ops,7".
		/// </summary>
		public static ISearchQuery BuildAccountSearchQuery(string accountName)
		{
			return new SimpleSearchQuery(
				ItemProperty.Id,
				ComparisonType.Like,
				SimpleSearchQuery.EscapeLikeValue(accountName) + '%');
		}

		/// <summary>
		/// Falls back to a fixed text when WellId is null or empty.
		/// </summary>
		public static string GenerateDisplayText(LocationLocal location)
		{
			if (!StringUtility.IsNullOrEmpty(location.WellId))
			{
				return location.WellId;
			}
			else
			{
				return a.ab(-387537951);
			}
		}

		/// <summary>
		/// String.Join treats a null Description as an empty part.
		/// </summary>
		public static string GenerateDisplayText(EquipmentLocal equipment)
		{
			return String.Join(a.ab(-387532123),
				new[] { equipment.BaseId.ToString(), equipment.Description });
		}

		public static string GenerateDisplayText(WorkOrderLocal workOrder)
		{
			return workOrder.Id.ToString();
		}

		/// <summary>
		/// Each number is formatted together with its province text. The province is replaced
		/// through PROVINCE_MAPPING when its lowercased form is a key and kept as-is otherwise. The
		/// results are joined with a fixed separator, so an empty array gives an empty string, as a
		/// null array does.
		/// </summary>
		public static string GeneratePRNText(ProvRegNumber[] prns)
		{
			if (prns != null)
			{
				string[] prnArray = new string[prns.Length];
				for (int i = 0; i < prns.Length; i++)
				{
					ProvRegNumber prn = prns[i];

					string province = PROVINCE_MAPPING.ContainsKey(prn.Province.ToLower()) ?
						PROVINCE_MAPPING[prn.Province.ToLower()] : prn.Province;
					prnArray[i] = String.Format(a.ab(-387537938), prn.PrnNumber, province);
				}

				return String.Join(a.ab(-387537922), prnArray);
			}
			else
			{
				return String.Empty;
			}
		}

		public static string GetSearchableFieldConfigFile()
		{
			return Path.Combine(ApplicationPaths.PluginsFolder,
				a.ab(-387537975)
				);
		}
		
		#endregion

		#region Core

		/// <summary>
		/// Uses streamed transfer, one-hour send and receive timeouts, and one-minute open and
		/// close timeouts. Transport security is switched on only when the auth service address
		/// starts with a fixed prefix, compared ignoring case.
		/// </summary>
		private static System.ServiceModel.Channels.Binding CreateBinding()
		{
			BasicHttpBinding roughneckBinding = new BasicHttpBinding
			{
				TransferMode = TransferMode.Streamed,
				MaxReceivedMessageSize = MAX_BASIC_RECEIVED_MESSAGE_SIZE,
				SendTimeout = new TimeSpan(1, 0, 0),
				ReceiveTimeout = new TimeSpan(1, 0, 0),
				CloseTimeout = new TimeSpan(0, 1, 0),
				OpenTimeout = new TimeSpan(0, 1, 0)
			};
			roughneckBinding.ReaderQuotas.MaxArrayLength = MAX_ARRAY_LENGTH;

			if (AUTH_SERVICE_URI.StartsWith(a.ab(-387538045), true, null))
			{
				roughneckBinding.Security.Mode = BasicHttpSecurityMode.Transport;
				roughneckBinding.Security.Transport.ClientCredentialType = HttpClientCredentialType.None;
			}

			return roughneckBinding;
		}

		/// <summary>
		/// Returns the trimmed first line of a config file in the plugins folder. A missing file
		/// falls through to the default. Any exception while reading is swallowed and also gives
		/// the default; that includes an empty file, whose ReadLine returns null before Trim.
		/// </summary>
		public static string GetBaseServiceUri()
		{
			try
			{
				string iCamPluginConfigFile = Path.Combine(ApplicationPaths.PluginsFolder,
					a.ab(-387538033));
				if (File.Exists(iCamPluginConfigFile))
				{
					using (var reader = new StreamReader(iCamPluginConfigFile))
					{
						return reader.ReadLine().Trim();
					}
				}
			}
			catch (Exception)
			{
			}

			// Default
			return a.ab(-387535748);
		}

		/// <summary>
		/// Keeps only the scheme and host, adding the port only when it is not the scheme's
		/// default. A base address that is not an absolute URI makes new Uri throw, and this method
		/// does not catch that.
		/// </summary>
		private static string GetServiceRootUri()
		{
			var baseUri = new Uri(GetBaseServiceUri());
			if (baseUri.IsDefaultPort)
			{
				return String.Format(a.ab(-387535832), baseUri.Scheme, baseUri.Host);
			}
			else
			{
				return String.Format(a.ab(-387535813), baseUri.Scheme, baseUri.Host, baseUri.Port);
			}
		}

		/// <summary>
		/// Returns, one per line, the descriptions of items whose parsed id is not in itemIds.
		/// Items are first keyed by id, so of several items sharing an id only the last is kept.
		/// For example, items with ids 3, 5 and 8 and itemIds [3, 8] give only the description of
		/// item 5.
		/// </summary>
		public static string GetMisssingItemNames(IList<DataEntity> items, IList<int> itemIds)
		{
			var itemDictionary = new Dictionary<int, DataEntity>();
			foreach (DataEntity item in items)
			{
				itemDictionary[ParseRoughneckItemId(item)] = item;
			}

			var missingItemNames = new StringBuilder();
			foreach (var pair in itemDictionary)
			{
				if (!itemIds.Contains(pair.Key))
				{
					if (missingItemNames.Length > 0)
					{
						missingItemNames.Append(Environment.NewLine);
					}

					missingItemNames.Append(pair.Value.Description);
				}
			}

			return missingItemNames.ToString();
		}

		/// <summary>
		/// The HTML format receives an extra leading argument, so the work order fields start at
		/// argument index 1 here and at 0 in the text version. The completion date uses the current
		/// culture's short date pattern.
		/// </summary>
		public static string GetWorkOrderHtmlEmailBody(WorkOrderLocal workOrder)
		{
			string emailFormat = a.ab(-387535858);
			return String.Format(emailFormat,
				a.ab(-387535405),
				workOrder.Id,
				workOrder.ExpectedCompletion.ToShortDateString(),
				workOrder.StatusType,
				workOrder.MaintenanceType,
				workOrder.GroupName,
				workOrder.Description);
		}

		public static string GetWorkOrderTextEmailBody(WorkOrderLocal workOrder)
		{
			string emailFormat = a.ab(-387535187);

			return String.Format(emailFormat,
				workOrder.Id,
				workOrder.ExpectedCompletion.ToShortDateString(),
				workOrder.StatusType,
				workOrder.MaintenanceType,
				workOrder.GroupName,
				workOrder.Description);
		}

		#endregion
	}
}
