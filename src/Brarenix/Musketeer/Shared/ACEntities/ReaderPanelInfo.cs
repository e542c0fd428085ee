using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// A panel's part in a group of readers.
	/// </summary>
	[Serializable]
	public class ReaderPanelInfo : BaseEntityInfo
	{
	}
}
