using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// An input that triggers a licence-plate reading.
	/// </summary>
	[Serializable]
	public class InputLprInfo : BaseEntityInfo
	{

		public int PanelId;

		/// <summary>
		/// The input's slot on its panel.
		/// </summary>
		public byte wOtputSlot;
	}
}
