using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// A reader at which the users of a time group clock in or out.
	/// </summary>
	[Serializable]
	public class TAReadersInfo : BaseEntityInfo
	{
		public int IdTimegroup;

		public int IdReader;

		/// <summary>
		/// True when passing the reader is an entry, false when it is an exit.
		/// </summary>
		public bool bIn = true;
	}
}
