using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// A group of inputs or outputs of one panel.
	/// </summary>
	[Serializable]
	public class GroupInfo : BaseEntityInfo
	{
		public int IdPanel;
	}
}
