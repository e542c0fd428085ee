using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// An output a licence-plate camera opens when it recognizes an allowed plate.
	/// </summary>
	[Serializable]
	public class LPROutputInfo : BaseEntityInfo
	{
		public int PanelId;

		public int LPRCameraId;

		/// <summary>
		/// The output's number on its panel.
		/// </summary>
		public int OutputNum;

		/// <summary>
		/// The output's slot on its panel.
		/// </summary>
		public int wOtputSlot;
	}
}
