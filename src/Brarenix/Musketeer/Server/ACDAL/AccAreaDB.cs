using System;
using System.Collections.Generic;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;

namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The access areas, car parks among them. Areas nest by IdParent.
	/// </summary>
	public class AccAreaDB : BaseDB<AccAreaDB>
	{
		protected override string[] Schema
		{
			get { return new[] { EntityTable("AccessAreas", "IdParent INTEGER NOT NULL") }; }
		}

		public override int GetFreeID()
		{
			return FreeId("AccessAreas");
		}

		private void Store(AccAreaInfo info)
		{
			Save("AccessAreas", info, "IdParent", info.IdParent);
		}

		private void Changed(AccAreaInfo info, EntityAction action)
		{
			OnEntityChanged(new EntitiesChangedEventArgs(new BaseEntityInfo[] { info }, EntityType.AccessArea, action));
		}

		/// <summary>
		/// Stores a new area and returns its id.
		/// </summary>
		public int InsertAccessArea(AccAreaInfo info)
		{
			info.ID = 0;
			Store(info);
			Changed(info, EntityAction.Insert);
			return info.ID;
		}

		/// <summary>
		/// Stores an area's settings; the change is announced unless noevents.
		/// </summary>
		public void UpdateAccessArea(AccAreaInfo info, bool noevents)
		{
			if (GetAccessAreaByID(info.ID) == null)
				throw new ArgumentException("No access area " + info.ID);
			Store(info);
			if (!noevents)
				Changed(info, EntityAction.Update);
		}

		/// <summary>
		/// Stores the count of cars in a car park; the change is announced unless noevents.
		/// </summary>
		public void UpdateAccessAreaCounter(AccAreaInfo info, bool noevents)
		{
			AccAreaInfo area = GetAccessAreaByID(info.ID);
			if (area == null)
				return;
			area.iCarParkingCurrCounter = info.iCarParkingCurrCounter;
			Store(area);
			if (!noevents)
				Changed(area, EntityAction.Update);
		}

		/// <summary>
		/// Stores how many cars a car park holds.
		/// </summary>
		public void UpdateAccessAreaMaxCounter(AccAreaInfo info)
		{
			AccAreaInfo area = GetAccessAreaByID(info.ID);
			if (area == null)
				return;
			area.iCarParkingMaxCounter = info.iCarParkingMaxCounter;
			Store(area);
			Changed(area, EntityAction.Update);
		}

		/// <summary>
		/// Deletes an area; the areas inside it move to its parent.
		/// </summary>
		public void DeleteAccessArea(int id)
		{
			AccAreaInfo info = GetAccessAreaByID(id);
			if (info != null)
				DeleteAccessAreaWithAccInfo(info);
		}

		/// <summary>
		/// Deletes an area, with the readers it holds and its car-park user groups; the areas inside
		/// it move to its parent.
		/// </summary>
		public void DeleteAccessAreaWithAccInfo(AccAreaInfo info)
		{
			foreach (AccAreaInfo child in GetAccessAreaByParentID(info.ID))
			{
				child.IdParent = info.IdParent;
				Store(child);
			}
			Delete("AccessAreas", "ID = @p0", info.ID);
			UserGroupCarParkingDB.Instance.DeleteUserGroupCarParkingByAccArea(info.ID);
			Changed(info, EntityAction.Delete);
		}

		/// <summary>
		/// Whether a user is in one of the car-park user groups of an area.
		/// </summary>
		public bool GetUsersByCarParking(int IdAccessArea)
		{
			var groups = new HashSet<int>(UserGroupCarParkingDB.Instance.GetUserGroupCarParkingByAccAreaId(IdAccessArea).Select(g => g.ID));
			return EmployeesDB.Instance.GetEmployees().Any(e => groups.Contains(e.wParkingSubGroup));
		}

		public AccAreaInfo[] GetAccessArea()
		{
			return Select<AccAreaInfo>("AccessAreas");
		}

		public AccAreaInfo GetAccessAreaByID(int id)
		{
			return SelectById<AccAreaInfo>("AccessAreas", id);
		}

		/// <summary>
		/// The areas directly inside an area.
		/// </summary>
		public AccAreaInfo[] GetAccessAreaByParentID(int id)
		{
			return Select<AccAreaInfo>("AccessAreas", "IdParent = @p0", id);
		}

		/// <summary>
		/// Every area inside an area, at any depth, nearest first.
		/// </summary>
		public AccAreaInfo[] GetAccessAreaReqursiveByParentID(int id)
		{
			AccAreaInfo[] all = GetAccessArea();
			var result = new List<AccAreaInfo>();
			var seen = new HashSet<int> { id };
			var parents = new Queue<int>();
			parents.Enqueue(id);
			while (parents.Count > 0)
			{
				int parent = parents.Dequeue();
				foreach (AccAreaInfo area in all.Where(a => a.IdParent == parent && seen.Add(a.ID)))
				{
					result.Add(area);
					parents.Enqueue(area.ID);
				}
			}
			return result.ToArray();
		}

		public AccAreaInfo[] GetCarParkingAccessAreas()
		{
			return GetAccessArea().Where(a => a.IsParking).ToArray();
		}

		public bool GetAccessAreaCarParkingExist()
		{
			return GetAccessArea().Any(a => a.IsParking);
		}

		/// <summary>
		/// The areas that may become car parks: neither car parks already nor used by a global
		/// anti-passback zone.
		/// </summary>
		public AccAreaInfo[] GetAvailableAccessAreasForCarParking()
		{
			return GetAccessArea().Where(a => !a.IsParking && !a.IsGlobalAp).ToArray();
		}

		/// <summary>
		/// Whether a global anti-passback zone or a car park uses the area.
		/// </summary>
		public bool IsOccupiedByGlobalApOrCarParking(int id)
		{
			AccAreaInfo area = GetAccessAreaByID(id);
			return area != null && (area.IsParking || area.IsGlobalAp);
		}

		/// <summary>
		/// The car parks with a reader on the panel.
		/// </summary>
		public AccAreaInfo[] GetAccessAreaCarParkingByPanel(int IdPanel)
		{
			return GetCarParkingAccessAreas().Where(a => a.AreaReaders.Any(r => r.IdPanel == IdPanel)).ToArray();
		}

		/// <summary>
		/// Whether a reader of the area is on a panel of the older AC-215 family, the models
		/// before the AC-825.
		/// </summary>
		public bool IsAccessAreaWithOldPanel(int areaid)
		{
			AccAreaInfo area = GetAccessAreaByID(areaid);
			if (area == null)
				return false;
			return area.AreaReaders.Select(r => PanelsDB.Instance.GetPanelsById(r.IdPanel))
				.Any(p => p != null && p.wACType < eACType.AC_8250_25);
		}
	}
}
