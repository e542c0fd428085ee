using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// An input or output as a member of an input or output group.
	/// </summary>
	[Serializable]
	public class InOutPanelInfo : BaseEntityInfo
	{
		public int IdPanel;

		public int IdInOut;

		public int IdInOutGroup;
	}
}
