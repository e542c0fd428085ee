using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// An operator of the guard-tour (DT) system.
	/// </summary>
	[Serializable]
	public class DTOperatorInfo : BaseEntityInfo
	{
	}
}
