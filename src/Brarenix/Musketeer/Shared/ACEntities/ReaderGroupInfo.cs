using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// A group of readers, named by tDesc.
	/// </summary>
	[Serializable]
	public class ReaderGroupInfo : BaseEntityInfo
	{
	}
}
