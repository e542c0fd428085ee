using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// An operator of the client programs.
	/// </summary>
	[Serializable]
	public class OperatorInfo : BaseEntityInfo
	{
		/// <summary>
		/// The password: given in clear when an operator is inserted or its password changed; never
		/// handed back by a read.
		/// </summary>
		public string tPassword = string.Empty;
	}
}
