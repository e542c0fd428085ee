using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// A scheduled action of the server beside the database actions (e.g. exporting the visitor
	/// list to a file).
	/// </summary>
	[Serializable]
	public class ExtraActionInfo : BaseEntityInfo
	{
		public eExtraAction eAction;

		/// <summary>
		/// Where the action writes.
		/// </summary>
		public string tPath = string.Empty;

		/// <summary>
		/// When the action last ran.
		/// </summary>
		public DateTime dtLastAction;

		/// <summary>
		/// True when the action is due, as the database reads it.
		/// </summary>
		public bool DoAction;
	}
}
