using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// A wallet of the guard-tour (DT) system.
	/// </summary>
	[Serializable]
	public class DTWalletInfo : BaseEntityInfo
	{
	}
}
