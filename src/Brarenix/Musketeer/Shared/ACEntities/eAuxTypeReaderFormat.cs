using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// What the auxiliary input of a custom reader format is used for.
	/// </summary>
	[Serializable]
	public enum eAuxTypeReaderFormat
	{
		AuxIn1
	}
}
