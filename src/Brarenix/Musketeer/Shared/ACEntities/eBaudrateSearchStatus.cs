using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// The progress of the search for the line speed of an HLX panel on a serial line.
	/// </summary>
	[Serializable]
	public enum eBaudrateSearchStatus : byte
	{
		searching,
		found,
		faluire
	}
}
