using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// Which cards a card read returns: those of the listed users.
	/// </summary>
	[Serializable]
	public class CardFlt
	{
		public int[] Users = new int[0];
	}
}
