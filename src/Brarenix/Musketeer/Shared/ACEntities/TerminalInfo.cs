using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// A biometric terminal, with the access-control reader it stands for.
	/// </summary>
	[Serializable]
	public class TerminalInfo : BaseEntityInfo
	{
		public ACReaderInfo ACReaderInfo = new ACReaderInfo();
	}
}
