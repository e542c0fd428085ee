using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// A system message (system event): something the server or an operator did, with its result.
	/// </summary>
	[Serializable]
	public class MessageInfo : BaseEntityInfo
	{
		public DateTime dtDate;

		/// <summary>
		/// The action, in the current language and in English.
		/// </summary>
		public string tEvent = string.Empty;

		public string tEventEng = string.Empty;

		/// <summary>
		/// The kind of entity acted on, in the current language and in English.
		/// </summary>
		public string tEntity = string.Empty;

		public string tEntityEng = string.Empty;

		/// <summary>
		/// tDesc in English.
		/// </summary>
		public string tDescEng = string.Empty;

		public string tDetails = string.Empty;

		public string tDetailsEng = string.Empty;

		public string tLocation = string.Empty;

		/// <summary>
		/// The panel concerned, 0 for none.
		/// </summary>
		public int IdPanel;

		/// <summary>
		/// The operator who did it, and the operator's id.
		/// </summary>
		public string tOperator = string.Empty;

		public int IdUser;

		public bool bSucceed = true;

		public MessageInfo()
		{
		}

		/// <summary>
		/// A message of now about a panel (0 for none).
		/// </summary>
		public MessageInfo(string tEvent, string tEventEng, int IdPanel, bool bSucceed, string tDetails, string tDetailsEng, string tLocation, string tOperator)
		{
			this.dtDate = DateTime.Now;
			this.tEvent = tEvent;
			this.tEventEng = tEventEng;
			this.IdPanel = IdPanel;
			this.bSucceed = bSucceed;
			this.tDetails = tDetails;
			this.tDetailsEng = tDetailsEng;
			this.tLocation = tLocation;
			this.tOperator = tOperator;
		}

		/// <summary>
		/// A message of now about an entity.
		/// </summary>
		public MessageInfo(string tEvent, string tEventEng, string tEntity, string tEntityEng, string tDetails, string tDetailsEng, int IdPanel, string tLocation, int IdUser, string tOperator)
		{
			this.dtDate = DateTime.Now;
			this.tEvent = tEvent;
			this.tEventEng = tEventEng;
			this.tEntity = tEntity;
			this.tEntityEng = tEntityEng;
			this.tDetails = tDetails;
			this.tDetailsEng = tDetailsEng;
			this.IdPanel = IdPanel;
			this.tLocation = tLocation;
			this.IdUser = IdUser;
			this.tOperator = tOperator;
		}
	}
}
