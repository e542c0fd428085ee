using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// A reader's global anti-passback setting.
	/// </summary>
	[Serializable]
	public class GlobalAntipReaderInfo : BaseEntityInfo
	{
		public bool bSoft;

		public int IdTimeZone;
	}
}
