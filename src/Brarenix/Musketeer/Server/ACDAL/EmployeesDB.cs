using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The users (employees). A user's number is its id; its photo is kept apart from it, in
	/// EmployeePictures.
	/// </summary>
	public class EmployeesDB : BaseDB<EmployeesDB>
	{
		protected override string[] Schema
		{
			get
			{
				return new[]
				{
					EntityTable("Employees", "IdDepartment INTEGER NOT NULL", "IdAccessGroup INTEGER NOT NULL"),
					"CREATE TABLE IF NOT EXISTS EmployeePictures (IdEmployee INTEGER PRIMARY KEY, Picture BLOB NOT NULL)"
				};
			}
		}

		/// <summary>
		/// Whether the users' photos are kept as files outside the database (RunInfo.bExternalPhotos).
		/// </summary>
		public bool bExternalFiles { get; set; }

		/// <summary>
		/// Stores a user with its key columns, without its photo (see UpdateEmployeePictureById);
		/// returns its id.
		/// </summary>
		internal int Store(EmployeeInfo info)
		{
			byte[] picture = info.Picture;
			info.Picture = null;
			try
			{
				return Save("Employees", info, "IdDepartment", info.IdDepartment, "IdAccessGroup", info.UserAccGrp == null ? 0 : info.UserAccGrp.ID);
			}
			finally
			{
				info.Picture = picture;
			}
		}

		public override int GetFreeID()
		{
			return FreeId("Employees");
		}

		public EmployeeInfo[] GetEmployees()
		{
			return Select<EmployeeInfo>("Employees");
		}

		/// <summary>
		/// The users by last name (then first name), or by number.
		/// </summary>
		public EmployeeInfo[] GetEmployees(bool orderByLastName, bool desc)
		{
			IEnumerable<EmployeeInfo> all = GetEmployees();
			IOrderedEnumerable<EmployeeInfo> ordered = orderByLastName
				? (desc ? all.OrderByDescending(e => e.tLastName).ThenByDescending(e => e.tFirstName) : all.OrderBy(e => e.tLastName).ThenBy(e => e.tFirstName))
				: (desc ? all.OrderByDescending(e => e.ID) : all.OrderBy(e => e.ID));
			return ordered.ToArray();
		}

		/// <summary>
		/// The user of a number, without photo, or null.
		/// </summary>
		public EmployeeInfo GetEmployeeInfoByNumber(int empnum)
		{
			return SelectById<EmployeeInfo>("Employees", empnum);
		}

		/// <summary>
		/// The user of a number, with photo when pic, or null.
		/// </summary>
		public EmployeeInfo GetEmployeeByNumber(int empnum, bool pic)
		{
			EmployeeInfo info = GetEmployeeInfoByNumber(empnum);
			if (info != null && pic)
				info.Picture = GetEmployeePictureByID(empnum);
			return info;
		}

		public EmployeeInfo GetEmployeeByCompanyNum(int com)
		{
			return GetEmployees().FirstOrDefault(e => e.iEmpCompany == com);
		}

		public EmployeeInfo GetEmployeeByPIN(string pin)
		{
			return string.IsNullOrEmpty(pin) ? null : GetEmployees().FirstOrDefault(e => e.tCodePIN == pin);
		}

		public EmployeeInfo GetEmployeeByPINDuress(string pin)
		{
			return string.IsNullOrEmpty(pin) ? null : GetEmployees().FirstOrDefault(e => e.tCodePINDuress == pin);
		}

		/// <summary>
		/// The user who holds a card of this code and site code, or null.
		/// </summary>
		public EmployeeInfo GetEmployeeByCardNum(ulong card, short site)
		{
			CardInfo info = CardsDB.Instance.GetUsedCards().FirstOrDefault(c => c.iCardCode == card && c.iSiteCode == site);
			return info == null ? null : GetEmployeeInfoByNumber(info.IdEmpNum);
		}

		public EmployeeInfo[] GetEmployeesByDep(int IdDep)
		{
			return Select<EmployeeInfo>("Employees", "IdDepartment = @p0", IdDep);
		}

		public bool GetIfEmployeesInDep(int dep)
		{
			return Scalar("SELECT 1 FROM Employees WHERE IdDepartment = @p0 LIMIT 1", dep) != null;
		}

		/// <summary>
		/// How many users an access group has.
		/// </summary>
		public int GetEmployeesByAccessGroup(int agID)
		{
			return Convert.ToInt32(Scalar("SELECT COUNT(*) FROM Employees WHERE IdAccessGroup = @p0", agID));
		}

		/// <summary>
		/// How many users a car-park user group has.
		/// </summary>
		public int GetEmployeesByCarParkingGroup(int agID)
		{
			return GetEmployees().Count(e => e.wParkingSubGroup == agID);
		}

		/// <summary>
		/// How many users a card-and-card group has.
		/// </summary>
		public int GetEmployeesByCardAndCardGroup(int agID)
		{
			return GetEmployees().Count(e => e.wCardAndCardGroup == agID);
		}

		/// <summary>
		/// The users whose events are shown in a colour.
		/// </summary>
		public EmployeeInfo[] GetEmployeesColor()
		{
			return GetEmployees().Where(e => e.cColor != 0).ToArray();
		}

		/// <summary>
		/// Whether a user has a number from from to to.
		/// </summary>
		public bool EmpNumRangeExist(long from, long to)
		{
			return Scalar("SELECT 1 FROM Employees WHERE ID >= @p0 AND ID <= @p1 LIMIT 1", from, to) != null;
		}

		/// <summary>
		/// The users that match the criteria given: a text criterion when not empty, a number when
		/// not 0. With byand a user must match them all, else one of them; with none given, every
		/// user matches. reader: the access group gives the user a time zone on that reader.
		/// UserFilter adds no criterion.
		/// </summary>
		public EmployeeInfo[] GetEmployeesByFilter(string firstname, string lastname, int usernumber, ulong cardnumber, string pincode,
			int accessgroup, int reader, bool byand, string iden, int cardandcard, int carpark, eUserFilter UserFilter)
		{
			var tests = new List<Func<EmployeeInfo, bool>>();
			if (!string.IsNullOrEmpty(firstname))
				tests.Add(e => Contains(e.tFirstName, firstname));
			if (!string.IsNullOrEmpty(lastname))
				tests.Add(e => Contains(e.tLastName, lastname));
			if (usernumber != 0)
				tests.Add(e => e.ID == usernumber);
			if (cardnumber != 0)
			{
				var holders = new HashSet<int>(CardsDB.Instance.GetUsedCards().Where(c => c.iCardCode == cardnumber).Select(c => c.IdEmpNum));
				tests.Add(e => holders.Contains(e.ID));
			}
			if (!string.IsNullOrEmpty(pincode))
				tests.Add(e => e.tCodePIN == pincode);
			if (accessgroup != 0)
				tests.Add(e => e.UserAccGrp != null && e.UserAccGrp.ID == accessgroup);
			if (reader != 0)
			{
				var groups = new HashSet<int>(AccReaderTZDB.Instance.GetReadresTZByID(reader).Where(r => r.IdTimeZone != 0).Select(r => r.IdAccessGroup));
				tests.Add(e => e.UserAccGrp != null && groups.Contains(e.UserAccGrp.ID));
			}
			if (!string.IsNullOrEmpty(iden))
				tests.Add(e => Contains(e.tIdentification, iden));
			if (cardandcard != 0)
				tests.Add(e => e.wCardAndCardGroup == cardandcard);
			if (carpark != 0)
				tests.Add(e => e.wParkingSubGroup == carpark);
			EmployeeInfo[] all = GetEmployees();
			if (tests.Count == 0)
				return all;
			return all.Where(e => byand ? tests.All(t => t(e)) : tests.Any(t => t(e))).ToArray();
		}

		private static bool Contains(string text, string part)
		{
			return text != null && text.IndexOf(part, StringComparison.OrdinalIgnoreCase) >= 0;
		}

		/// <summary>
		/// A user's photo, or null.
		/// </summary>
		public byte[] GetEmployeePictureByID(int UserId)
		{
			return (byte[])Scalar("SELECT Picture FROM EmployeePictures WHERE IdEmployee = @p0", UserId);
		}

		/// <summary>
		/// Stores a user's photo; an empty or null one deletes it.
		/// </summary>
		public void UpdateEmployeePictureById(int UserId, byte[] bytePic)
		{
			if (bytePic == null || bytePic.Length == 0)
				Execute("DELETE FROM EmployeePictures WHERE IdEmployee = @p0", UserId);
			else
				Execute("INSERT OR REPLACE INTO EmployeePictures (IdEmployee, Picture) VALUES (@p0, @p1)", UserId, bytePic);
		}

		/// <summary>
		/// Stores a new user and returns its number. A user given a number keeps it, unless a user
		/// has that number already; one without gets the next free number. A photo given is stored
		/// with it.
		/// </summary>
		public int InsertEmployee(EmployeeInfo info)
		{
			if (info.ID > 0 && GetEmployeeInfoByNumber(info.ID) != null)
				throw new ArgumentException("User number " + info.ID + " exists already");
			int id = Store(info);
			if (info.Picture != null)
				UpdateEmployeePictureById(id, info.Picture);
			return id;
		}

		/// <summary>
		/// Stores new users, each in the access group accgrp when it is not 0, and returns their
		/// numbers in order.
		/// </summary>
		public int[] MassInsertEmployees(EmployeeInfo[] employees, int accgrp)
		{
			var ids = new int[employees.Length];
			for (int i = 0; i < employees.Length; i++)
			{
				if (accgrp != 0)
					employees[i].UserAccGrp = AccGrpDB.Instance.GetAccessGrpById(accgrp) ?? new AccGrpInfo { ID = accgrp };
				ids[i] = InsertEmployee(employees[i]);
			}
			return ids;
		}

		/// <summary>
		/// Stores a user's settings (and its photo when one is given) and queues the user for the
		/// panels that keep it.
		/// </summary>
		public void UpdateEmployee(EmployeeInfo info)
		{
			if (GetEmployeeInfoByNumber(info.ID) == null)
				throw new ArgumentException("No user " + info.ID);
			Store(info);
			if (info.Picture != null)
				UpdateEmployeePictureById(info.ID, info.Picture);
			DownloadUser(info);
		}

		/// <summary>
		/// Queues a user for each panel that keeps it in a slot: the panel's network sends the user
		/// as GetUserByPanel gives it.
		/// </summary>
		public void DownloadUser(EmployeeInfo info)
		{
			foreach (SlotInfo slot in UserSlots(info.ID))
				QueueUser(info.ID, slot);
		}

		/// <summary>
		/// Queues the users of an access group for the panels that keep them: the reader time
		/// zones of the group changed.
		/// </summary>
		internal void DownloadAccessGroup(int accgrp)
		{
			foreach (EmployeeInfo info in Select<EmployeeInfo>("Employees", "IdAccessGroup = @p0", accgrp))
				DownloadUser(info);
		}

		/// <summary>
		/// A user as a panel keeps it: its slot there, and, for a user of an access group, the
		/// time zone in which it may pass each reader of the panel (by reader number; 0: never).
		/// </summary>
		private static EmployeeInfo ForPanel(EmployeeInfo info, int pnl)
		{
			info.iEmpSlot = SlotDB.Instance.GetSlotUserById(info.ID, pnl);
			if (info.UserAccGrp == null || info.UserAccGrp.ID == 0)
				return info;
			ReaderInfo[] readers = ReaderDB.Instance.GetReadersByPanel(pnl).Where(r => r.wReader > 0).ToArray();
			AccReaderTZInfo[] rules = AccReaderTZDB.Instance.GetReadresTZByAcc(info.UserAccGrp.ID);
			info.IdTZReader = new byte[readers.Length == 0 ? 0 : readers.Max(r => (int)r.wReader)];
			foreach (ReaderInfo reader in readers)
			{
				AccReaderTZInfo rule = rules.FirstOrDefault(a => a.IdReader == reader.ID && a.IdTimeZone != 0);
				if (rule != null)
					info.IdTZReader[reader.wReader - 1] = (byte)rule.IdTimeZone;
			}
			return info;
		}

		private SlotInfo[] UserSlots(int usr)
		{
			return SlotDB.Instance.GetSlotUsers().Where(s => s.IdEntity == usr).ToArray();
		}

		private static void QueueUser(int usr, SlotInfo slot)
		{
			BasePanelInfo panel = PanelsDB.Instance.GetPanelsById(slot.IdPanel);
			if (panel != null)
				DownloadDB.Instance.InsertPanelDownloads(panel.ID, new DownloadInfo(panel.IdNetwork, panel.ID, AC215Commands.CMD_UPDATE_EMPLOYEE, usr, slot.IdSlot, 0));
		}

		/// <summary>
		/// Deletes a user with its photo and its field values. Its cards become free, and each panel
		/// that kept it is sent its slot empty.
		/// </summary>
		public void DeleteEmployee(int id)
		{
			foreach (CardInfo card in CardsDB.Instance.GetCardsByUser(id))
			{
				card.IdEmpNum = 0;
				CardsDB.Instance.UpdateCard(card);
			}
			Delete("Employees", "ID = @p0", id);
			Execute("DELETE FROM EmployeePictures WHERE IdEmployee = @p0", id);
			EmployeeUserFieldDB.Instance.DeleteEmployeeUserFieldByUserId(id);
			foreach (SlotInfo slot in UserSlots(id))
			{
				SlotDB.Instance.DeleteSlotUser(slot);
				QueueUser(id, slot);
			}
		}

		/// <summary>
		/// A user as a panel keeps it: with its slot there (iEmpSlot, 0 when the panel does not keep
		/// it) and its time zone of each reader there. A user that does not exist (deleted) comes back empty, with its number and slot 0,
		/// so that the panel is sent an empty slot.
		/// </summary>
		public EmployeeInfo GetUserByPanel(int usr, int pnl)
		{
			EmployeeInfo info = GetEmployeeInfoByNumber(usr);
			if (info == null)
				return new EmployeeInfo { ID = usr };
			return ForPanel(info, pnl);
		}

		/// <summary>
		/// The users a download row of a panel sends, by number: the row's record and its MassIds.
		/// Empty when the row is not one of that panel.
		/// </summary>
		private Dictionary<int, EmployeeInfo> GetEmployeesOfDownload(int dwn, int pnl)
		{
			var users = new Dictionary<int, EmployeeInfo>();
			DownloadInfo row = DownloadDB.Instance.GetDownloads(null).FirstOrDefault(d => d.ID == dwn);
			if (row == null || row.IdPanel != pnl)
				return users;
			foreach (int usr in new[] { row.IdRecord }.Concat(row.MassIds ?? new int[0]).Where(u => u > 0).Distinct())
			{
				EmployeeInfo info = GetEmployeeInfoByNumber(usr);
				if (info != null)
					users[usr] = ForPanel(info, pnl);
			}
			return users;
		}

		/// <summary>
		/// The users that download row dwn of panel pnl sends.
		/// </summary>
		public IEnumerable<EmployeeInfo> GetEmployeesByDownloadId(int dwn, int pnl)
		{
			return GetEmployeesOfDownload(dwn, pnl).Values.ToArray();
		}

		/// <summary>
		/// The users that each of the download rows ids of panel pnl sends: by row id, then by user
		/// number.
		/// </summary>
		public Dictionary<int, Dictionary<int, EmployeeInfo>> GetEmployeesByPanelDownloadIds(IEnumerable<int> ids, int pnl)
		{
			var result = new Dictionary<int, Dictionary<int, EmployeeInfo>>();
			foreach (int id in ids.Distinct())
				result[id] = GetEmployeesOfDownload(id, pnl);
			return result;
		}

		private IEnumerable<int> FreeEmpCompanies(int start)
		{
			var used = new HashSet<int>(GetEmployees().Select(e => e.iEmpCompany));
			for (int com = Math.Max(start, 1); ; com++)
				if (!used.Contains(com))
					yield return com;
		}

		/// <summary>
		/// The smallest company number from 1 that no user has.
		/// </summary>
		public int GetFreeEmpCompany()
		{
			return FreeEmpCompanies(1).First();
		}

		/// <summary>
		/// The free company number after the one GetFreeEmpCompany gives, for a second user added
		/// with the first.
		/// </summary>
		public int GetFreeEmpCompanySecond()
		{
			return FreeEmpCompanies(1).Skip(1).First();
		}

		/// <summary>
		/// The smallest company number from start on that no user has.
		/// </summary>
		public int GetMinEmpCompanyFree(int start)
		{
			return FreeEmpCompanies(start).First();
		}

		public bool IsFreeEmpCompany(int com)
		{
			return GetEmployees().All(e => e.iEmpCompany != com);
		}

		/// <summary>
		/// Whether a user has a PIN code whose number is from from to to.
		/// </summary>
		public bool PinCodeRangeExist(long from, long to)
		{
			long pin;
			return GetEmployees().Any(e => long.TryParse(e.tCodePIN, out pin) && pin >= from && pin <= to);
		}

		/// <summary>
		/// Whether a date written as a number yyyyMMdd is a day the users' dates can hold.
		/// </summary>
		public bool IsValidDate(int date)
		{
			DateTime day;
			return DateTime.TryParseExact(date.ToString("D8"), "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out day)
				&& day.Year >= 1753;
		}

		/// <summary>
		/// The users as a table for export: one row per user.
		/// </summary>
		public DataSet GetEmployeesDSForExport()
		{
			var table = new DataTable("Employees");
			table.Columns.Add("ID", typeof(int));
			table.Columns.Add("tFirstName", typeof(string));
			table.Columns.Add("tLastName", typeof(string));
			table.Columns.Add("iEmpCompany", typeof(int));
			table.Columns.Add("tIdentification", typeof(string));
			table.Columns.Add("IdDepartment", typeof(int));
			table.Columns.Add("IdAccessGroup", typeof(int));
			table.Columns.Add("tCodePIN", typeof(string));
			table.Columns.Add("dtStartDate", typeof(DateTime));
			table.Columns.Add("dtStopDate", typeof(DateTime));
			table.Columns.Add("bValidDate", typeof(bool));
			foreach (EmployeeInfo e in GetEmployees())
				table.Rows.Add(e.ID, e.tFirstName, e.tLastName, e.iEmpCompany, e.tIdentification, e.IdDepartment,
					e.UserAccGrp == null ? 0 : e.UserAccGrp.ID, e.tCodePIN, e.dtStartDate, e.dtStopDate, e.bValidDate);
			var set = new DataSet("Employees");
			set.Tables.Add(table);
			return set;
		}

		/// <summary>
		/// The folder the users' photos are written to as files: Photos beside the database file.
		/// </summary>
		private static string PhotosFolder()
		{
			return Path.Combine(Path.GetDirectoryName(GetDatabaseFile(MyConnectionString)), "Photos");
		}

		/// <summary>
		/// Writes each user's photo as a file named by the user's number into the photos folder.
		/// </summary>
		public bool ExportPhotos()
		{
			string folder = PhotosFolder();
			Directory.CreateDirectory(folder);
			foreach (var photo in Query(r => new KeyValuePair<int, byte[]>(Convert.ToInt32(r["IdEmployee"]), (byte[])r["Picture"]), "SELECT IdEmployee, Picture FROM EmployeePictures"))
				File.WriteAllBytes(Path.Combine(folder, photo.Key + ".jpg"), photo.Value);
			return true;
		}

		/// <summary>
		/// Writes the visitors (the users of the visitors' departments) to a CSV file at path:
		/// number, first name, last name, identification, start and stop date.
		/// </summary>
		public void ExportVisitors(string path)
		{
			var departments = new HashSet<int>(DepartmentDB.Instance.GetDepartment(true).Select(d => d.ID));
			var lines = new List<string> { "ID,FirstName,LastName,Identification,StartDate,StopDate" };
			foreach (EmployeeInfo e in GetEmployees().Where(e => departments.Contains(e.IdDepartment)))
				lines.Add(string.Join(",", new[] { e.ID.ToString(), Csv(e.tFirstName), Csv(e.tLastName), Csv(e.tIdentification),
					e.dtStartDate.ToString("s"), e.dtStopDate.ToString("s") }));
			File.WriteAllLines(path, lines);
		}

		private static string Csv(string text)
		{
			text = text ?? string.Empty;
			return text.IndexOfAny(new[] { ',', '"', '\n', '\r' }) < 0 ? text : "\"" + text.Replace("\"", "\"\"") + "\"";
		}

		/// <summary>
		/// Stores the departments, access groups, cards, card-and-card groups and users of an import,
		/// in that order: one of an id that exists is updated, the others are added. A department or
		/// access group added gets a new id, and the cards and users that name its id in the import
		/// are stored with the new one. An import with a card whose code another card has (stored,
		/// or earlier in the import) is refused before anything is stored.
		/// </summary>
		public bool ImportEmloyees(List<EmployeeInfo> lstEmployees, List<DepartmentInfo> lstDepartments, List<AccGrpInfo> lstAccessGroups, List<CardInfo> lstCardInfo, List<UserCardAndCardGroupInfo> lstCardCard)
		{
			var codes = new HashSet<Tuple<int, int, ulong>>(CardsDB.Instance.GetCards()
				.Where(c => !(lstCardInfo ?? new List<CardInfo>()).Any(i => i.ID > 0 && i.ID == c.ID))
				.Select(c => Tuple.Create(c.eCardType, c.iSiteCode, c.iCardCode)));
			foreach (CardInfo info in lstCardInfo ?? new List<CardInfo>())
				if (!codes.Add(Tuple.Create(info.eCardType, info.iSiteCode, info.iCardCode)))
					throw new ArgumentException("Card " + info.iCardCode + " exists already");

			var departments = new Dictionary<int, int>();
			foreach (DepartmentInfo info in lstDepartments ?? new List<DepartmentInfo>())
				if (DepartmentDB.Instance.GetDepartmentById(info.ID) != null)
					DepartmentDB.Instance.UpdateDepartment(info);
				else
				{
					int old = info.ID;
					int id = DepartmentDB.Instance.InsertDepartment(info);
					if (old > 0)
						departments[old] = id;
				}
			var groups = new Dictionary<int, int>();
			foreach (AccGrpInfo info in lstAccessGroups ?? new List<AccGrpInfo>())
				if (AccGrpDB.Instance.GetAccessGrpById(info.ID) != null)
					AccGrpDB.Instance.UpdateAccGrp(info);
				else
				{
					int old = info.ID;
					int id = AccGrpDB.Instance.InsertAccGrp(info);
					if (old > 0)
						groups[old] = id;
				}
			int moved;
			foreach (CardInfo info in lstCardInfo ?? new List<CardInfo>())
			{
				if (groups.TryGetValue(info.IdAccessGroup, out moved))
					info.IdAccessGroup = moved;
				if (CardsDB.Instance.GetCardById(info.ID) != null)
					CardsDB.Instance.UpdateCard(info);
				else
					CardsDB.Instance.InsertCard(info);
			}
			foreach (UserCardAndCardGroupInfo info in lstCardCard ?? new List<UserCardAndCardGroupInfo>())
				if (UserCardAndCardGroupDB.Instance.GetUserCardAndCardGroups().Any(g => g.ID == info.ID))
					UserCardAndCardGroupDB.Instance.UpdateUserCardAndCardGroup(info);
				else
					UserCardAndCardGroupDB.Instance.InsertUserCardAndCardGroup(info);
			foreach (EmployeeInfo info in lstEmployees ?? new List<EmployeeInfo>())
			{
				if (departments.TryGetValue(info.IdDepartment, out moved))
					info.IdDepartment = moved;
				if (info.UserAccGrp != null && groups.TryGetValue(info.UserAccGrp.ID, out moved))
					info.UserAccGrp = AccGrpDB.Instance.GetAccessGrpById(moved);
				if (GetEmployeeInfoByNumber(info.ID) != null)
					UpdateEmployee(info);
				else
					InsertEmployee(info);
			}
			return true;
		}

		/// <summary>
		/// Whether each of these users has a photo.
		/// </summary>
		public bool UsersWithPhotoValidation(int[] usIds)
		{
			return usIds.All(id => Scalar("SELECT 1 FROM EmployeePictures WHERE IdEmployee = @p0", id) != null);
		}
	}
}
