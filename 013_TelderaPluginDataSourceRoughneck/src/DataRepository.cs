/*
 * Keeps an in-memory copy of one account's locations, equipment and work orders, and queues each
 * change until Flush writes it to the data store. The constructor fills three id-keyed caches from
 * the store. The AddOrUpdate methods copy a fetched entity's fields onto the matching cached
 * record, creating the record if the id is new. Each record is then queued as created or updated,
 * depending on its IsPersisted flag. The Delete methods take the record out of the cache and queue
 * it for deletion, and Flush submits every queue to the store's Record API and then empties the
 * queues. All public methods lock one shared object, so calls from different threads run one at a
 * time.
 */
using System;
using System.Collections.Generic;

using Teldera.DataStore;
using Teldera.Utility;
using Teldera.Plugin.DataSource.Roughneck.Data;

using LocationModel = Peldetix.Roughneck.Entities.Location;
using EquipmentmModel = Peldetix.Roughneck.Entities.Equipment;
using WorkOrderModel = Peldetix.Roughneck.Entities.WorkOrder;

namespace Teldera.Plugin.DataSource.Roughneck
{
	/// <summary>
	/// Each instance serves one account: it loads only that account's records, and every record it
	/// writes gets relatedAccountName stamped on it.
	/// </summary>
	public class DataRepository
	{
		#region Private Fields

		private readonly DataStoreManager dataStoreManager;
		private readonly string relatedAccountName;

		/// <summary>
		/// This one lock guards the three caches and all nine pending lists together, so a Flush
		/// never sees an AddOrUpdate or Delete that is only half applied.
		/// </summary>
		private readonly object syncRoot = new object();

		/// <summary>
		/// The caches hold the same record objects that get queued, so a later edit to a cached
		/// record also changes what the next Flush writes.
		/// </summary>
		private readonly IDictionary<int, LocationLocal> locationCache = new Dictionary<int, LocationLocal>();
		private readonly IDictionary<int, EquipmentLocal> equipmentCache = new Dictionary<int, EquipmentLocal>();
		private readonly IDictionary<int, WorkOrderLocal> workOrderCache = new Dictionary<int, WorkOrderLocal>();

		/// <summary>
		/// Pending changes since the last Flush, as one created/updated/deleted triple for each
		/// entity type.
		/// </summary>
		private IList<LocationLocal> createdLocations = new List<LocationLocal>();
		private IList<LocationLocal> updatedLocations = new List<LocationLocal>();
		private IList<LocationLocal> deletedLocations = new List<LocationLocal>();

		private IList<EquipmentLocal> createdEquipments = new List<EquipmentLocal>();
		private IList<EquipmentLocal> updatedEquipments = new List<EquipmentLocal>();
		private IList<EquipmentLocal> deletedEquipments = new List<EquipmentLocal>();

		private IList<WorkOrderLocal> createdWorkOrders = new List<WorkOrderLocal>();
		private IList<WorkOrderLocal> updatedWorkOrders = new List<WorkOrderLocal>();
		private IList<WorkOrderLocal> deletedWorkOrders = new List<WorkOrderLocal>();

		#endregion

		#region Constructor

		/// <summary>
		/// Loading runs without the lock because the instance is not yet shared. If the store
		/// returns two records with the same Id, the later one replaces the earlier one in the
		/// cache.
		/// </summary>
		public DataRepository(DataStoreManager dataStoreMananger, string relatedAccount)
		{
			dataStoreManager = dataStoreMananger;
			relatedAccountName = relatedAccount;

			// Cache the existing data in memory
			var locations = dataStoreMananger.Record.GetRecords<LocationLocal>(a.ab(-387533244), relatedAccount);
			foreach (var location in locations)
			{
				locationCache[location.Id] = location;
			}

			var equipments = dataStoreMananger.Record.GetRecords<EquipmentLocal>(a.ab(-387533236), relatedAccount);
			foreach (var equipment in equipments)
			{
				equipmentCache[equipment.Id] = equipment;
			}

			var workOrders = dataStoreMananger.Record.GetRecords<WorkOrderLocal>(a.ab(-387533216), relatedAccount);
			foreach (var workOrder in workOrders)
			{
				workOrderCache[workOrder.Id] = workOrder;
			}
		}

		/// <summary>
		/// Leaves the data store manager and the account name null, with empty caches and queues.
		/// </summary>
		public DataRepository()
		{
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Copies the values under the lock, so callers can enumerate the result while other
		/// threads change the cache. The records inside are the cached objects themselves, not
		/// copies.
		/// </summary>
		public IList<LocationLocal> GetAllLocations()
		{
			lock (syncRoot)
			{
				return new List<LocationLocal>(locationCache.Values);
			}
		}

		public IList<EquipmentLocal> GetAllEquipments()
		{
			lock (syncRoot)
			{
				return new List<EquipmentLocal>(equipmentCache.Values);
			}
		}

		public IList<WorkOrderLocal> GetAllWorkOrders()
		{
			lock (syncRoot)
			{
				return new List<WorkOrderLocal>(workOrderCache.Values);
			}
		}

		/// <summary>
		/// Finds or creates the cached record for location.Id and overwrites all its mapped fields.
		/// It then queues the record: to updatedLocations when IsPersisted is true, otherwise to
		/// createdLocations. The argument is checked by ArgumentValidator before the lock is taken.
		/// </summary>
		public void AddOrUpdateLocation(LocationModel location)
		{
			ArgumentValidator.ValidateNotNull(location, a.ab(-387532141));

			lock (syncRoot)
			{
				var l = null as LocationLocal;
				if (locationCache.ContainsKey(location.Id))
				{
					l = locationCache[location.Id];
				}
				else
				{
					l = new LocationLocal();
					locationCache[location.Id] = l;
				}

				l.RelatedAccount = relatedAccountName;
				l.Id = location.Id;
				l.WellId = location.WellId;
				// The enum value is stored as its ToString text.
				l.WellIdType = location.WellIdType.ToString();
				l.CreationContactId = location.CreationContactId;
				l.CompanyId = location.CompanyId;
				l.District = location.District;
				l.Area = location.Area;
				l.Field = location.Field;
				l.Name = location.Name;
				l.ContactName = location.ContactName;
				l.ContactPhone = location.ContactPhone;
				l.StatusId = location.StatusId;
				l.Status = location.Status;
				l.TypeId = location.TypeId;
				l.Type = location.Type;
				
				if (l.IsPersisted)
				{
					updatedLocations.Add(l);
				}
				else
				{
					createdLocations.Add(l);
				}
			}
		}

		/// <summary>
		/// Follows the same find-or-create and queueing steps as AddOrUpdateLocation, here for
		/// equipment.
		/// </summary>
		public void AddOrUpdateEquipment(EquipmentmModel equipment)
		{
			ArgumentValidator.ValidateNotNull(equipment, a.ab(-387531987));

			lock (syncRoot)
			{
				var e = null as EquipmentLocal;
				if (equipmentCache.ContainsKey(equipment.Id))
				{
					e = equipmentCache[equipment.Id];
				}
				else
				{
					e = new EquipmentLocal();
					equipmentCache[equipment.Id] = e;
				}

				e.RelatedAccount = relatedAccountName;
				e.Id = equipment.Id;
				e.BaseId = equipment.BaseId;
				e.ANumber = equipment.ANumber;
				// Helper.GeneratePRNText collapses the PrnNumbers array into one string; a null
				// array gives String.Empty.
				e.PrnNumber = Helper.GeneratePRNText(equipment.PrnNumbers);
				e.CompanyId = equipment.CompanyId;
				e.CreationContactId = equipment.CreationContactId;
				e.Description = equipment.Description;
				e.SerialNumber = equipment.SerialNumber;
				e.FieldTagNumber = equipment.FieldTagNumber;
				e.IsDraft = equipment.IsDraft;
				// LocationId is the link that GetLocationByEquipment follows into the location
				// cache.
				e.LocationId = equipment.LocationId;
				e.Modified = equipment.Modified;
				e.StatusId = equipment.StatusId;
				e.Status = equipment.Status;

				if (e.IsPersisted)
				{
					updatedEquipments.Add(e);
				}
				else
				{
					createdEquipments.Add(e);
				}
			}
		}

		/// <summary>
		/// Follows the same find-or-create and queueing steps as AddOrUpdateLocation, here for work
		/// orders.
		/// </summary>
		public void AddOrUpdateWorkOrder(WorkOrderModel workOrder)
		{
			ArgumentValidator.ValidateNotNull(workOrder, a.ab(-387531971));

			lock (syncRoot)
			{
				var wo = null as WorkOrderLocal;
				if (workOrderCache.ContainsKey(workOrder.Id))
				{
					wo = workOrderCache[workOrder.Id];
				}
				else
				{
					wo = new WorkOrderLocal();
					workOrderCache[workOrder.Id] = wo;
				}

				wo.RelatedAccount = relatedAccountName;
				wo.Id = workOrder.Id;
				wo.CreationContactId = workOrder.CreationContactId;
				wo.CompanyId = workOrder.CompanyId;
				wo.Modified = workOrder.Modified;
				wo.StatusType = workOrder.StatusType.ToString();
				wo.GroupName = workOrder.GroupName;
				wo.Description = workOrder.Description;
				wo.IsDraft = workOrder.IsDraft;
				wo.IsScheduled = workOrder.IsScheduled;
				wo.ExpectedCompletion = workOrder.ExpectedCompletion;
				wo.MaintenanceTypeId = workOrder.MaintenanceTypeId;
				wo.MaintenanceType = workOrder.MaintenanceType;

				if (wo.IsPersisted)
				{
					updatedWorkOrders.Add(wo);
				}
				else
				{
					createdWorkOrders.Add(wo);
				}
			}
		}

		/// <summary>
		/// Returns null rather than throwing when the id is not cached, which includes an id
		/// already removed by DeleteLocation.
		/// </summary>
		public LocationLocal GetLocation(int locationId)
		{
			lock (syncRoot)
			{
				return locationCache.ContainsKey(locationId) ? locationCache[locationId] : null;
			}
		}

		public EquipmentLocal GetEquipment(int equipmentId)
		{
			lock (syncRoot)
			{
				return equipmentCache.ContainsKey(equipmentId) ? equipmentCache[equipmentId] : null;
			}
		}

		public WorkOrderLocal GetWorkOrder(int workOrderId)
		{
			lock (syncRoot)
			{
				return workOrderCache.ContainsKey(workOrderId) ? workOrderCache[workOrderId] : null;
			}
		}

		/// <summary>
		/// Unlike the single-entity getters, this throws KeyNotFoundException if either the
		/// equipment id or that equipment's LocationId is not cached.
		/// </summary>
		public LocationLocal GetLocationByEquipment(int equipmentId)
		{
			lock (syncRoot)
			{
				return locationCache[equipmentCache[equipmentId].LocationId];
			}
		}

		/// <summary>
		/// An unknown id is ignored. A second delete of the same id does nothing, because the first
		/// call already removed it from the cache.
		/// </summary>
		public void DeleteLocation(int locationId)
		{
			lock (syncRoot)
			{
				if (locationCache.ContainsKey(locationId))
				{
					var location = locationCache[locationId];

					locationCache.Remove(locationId);
					deletedLocations.Add(location);
				}
			}
		}

		public void DeleteEquipment(int equipmentId)
		{
			lock (syncRoot)
			{
				if (equipmentCache.ContainsKey(equipmentId))
				{
					var equipment = equipmentCache[equipmentId];

					equipmentCache.Remove(equipmentId);
					deletedEquipments.Add(equipment);
				}
			}
		}

		public void DeleteWorkOrder(int workOrderId)
		{
			lock (syncRoot)
			{
				if (workOrderCache.ContainsKey(workOrderId))
				{
					var workOrder = workOrderCache[workOrderId];

					workOrderCache.Remove(workOrderId);
					deletedWorkOrders.Add(workOrder);
				}
			}
		}

		/// <summary>
		/// Writes in a fixed order: creates, then updates, then deletes, first for locations, then
		/// equipment, then work orders. The queues are cleared only after all nine calls return. If
		/// any call throws, every queue keeps its entries and the lock statement releases the lock.
		/// </summary>
		public void Flush()
		{
			lock (syncRoot)
			{
				dataStoreManager.Record.CreateRecords(createdLocations);
				dataStoreManager.Record.UpdateRecords(updatedLocations);
				dataStoreManager.Record.DeleteRecords(deletedLocations);

				dataStoreManager.Record.CreateRecords(createdEquipments);
				dataStoreManager.Record.UpdateRecords(updatedEquipments);
				dataStoreManager.Record.DeleteRecords(deletedEquipments);

				dataStoreManager.Record.CreateRecords(createdWorkOrders);
				dataStoreManager.Record.UpdateRecords(updatedWorkOrders);
				dataStoreManager.Record.DeleteRecords(deletedWorkOrders);

				// Clear empties the lists in place; the list objects themselves stay the same.
				createdLocations.Clear();
				updatedLocations.Clear();
				deletedLocations.Clear();

				createdEquipments.Clear();
				updatedEquipments.Clear();
				deletedEquipments.Clear();

				createdWorkOrders.Clear();
				updatedWorkOrders.Clear();
				deletedWorkOrders.Clear();
			}
		}

		#endregion
	}
}
