using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// A licence plate used as a user's credential, kept for the access-control card that
	/// carries it; its description is the plate.
	/// </summary>
	[Serializable]
	public class LPCredentialInfo : BaseEntityInfo
	{
	}
}
