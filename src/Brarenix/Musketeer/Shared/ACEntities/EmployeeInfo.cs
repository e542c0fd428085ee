using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// A user (employee) and the access the panels give them.
	/// </summary>
	[Serializable]
	public class EmployeeInfo : BaseEntityInfo
	{
		public int iEmpSlot;

		public string tFirstName = string.Empty;

		public string tLastName = string.Empty;

		/// <summary>
		/// The user's number in the company, 0 for none.
		/// </summary>
		public int iEmpCompany;

		/// <summary>
		/// The user's identification (identity card) number.
		/// </summary>
		public string tIdentification = string.Empty;

		/// <summary>
		/// The user's access group.
		/// </summary>
		public AccGrpInfo UserAccGrp = new AccGrpInfo();

		/// <summary>
		/// The colour the user's events are shown in (ARGB), 0 for none.
		/// </summary>
		public int cColor;

		/// <summary>
		/// The user's photo, kept apart and filled only by the reads that ask for it.
		/// </summary>
		public byte[] Picture;

		/// <summary>
		/// The user's department, as far as the read that made this filled it.
		/// </summary>
		public DepartmentInfo UserDepartment = new DepartmentInfo();

		/// <summary>
		/// Whether access events of this user are e-mailed (notifications of the *UserEmail kind).
		/// </summary>
		public bool bEmailNotifications;

		/// <summary>
		/// The user's department, 0 for none.
		/// </summary>
		public int IdDepartment;

		public string tCodePIN = string.Empty;

		public string tCodePINDuress = string.Empty;

		public DateTime dtStartDate;

		public DateTime dtStopDate;

		public bool bValidDate;

		public int IdOutputsGroup;

		/// <summary>
		/// The time zone of each reader.
		/// </summary>
		public byte[] IdTZReader = new byte[0];

		public int iCounter;

		public bool bEnabledCount;

		public bool bExtended;

		public bool bHandicap;

		public bool bAccessDenied;

		public bool bMasterUser;

		public int wParkingSubGroup;

		public int wCardAndCardGroup;

		public int iAntipassbackImmunity;

		public bool bInterlockGroupImmunity;

		public byte DualAuthenticationForceTimezone;

		public byte DualAuthenticationImmunityTimezone;

		public bool DualAuthenticationTimezoneIsEnabled;

		/// <summary>
		/// The area whose exit readers end a visitor's visit.
		/// </summary>
		public int iVisitorEnableArea;

		/// <summary>
		/// What ends a visitor's access when the visit ends.
		/// </summary>
		public eVisitorDisable eVisitorDisable;

		public CardInfo[] UserCards = new CardInfo[0];
	}
}
