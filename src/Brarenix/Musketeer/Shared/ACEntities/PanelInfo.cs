using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// An AC-215 panel.
	/// </summary>
	[Serializable]
	public class PanelInfo : BasePanelInfo
	{
		public bool bAnalog;

		/// <summary>
		/// The PTZ preset positions of the panel's two cameras.
		/// </summary>
		public int bPTZpresetCamera1;

		public int bPTZpresetCamera2;

		/// <summary>
		/// Whether a model number (eACType) is of the AC-215 family, the models before the AC-825.
		/// </summary>
		public static bool Is215(int acType)
		{
			return acType > 0 && acType < (int)eACType.AC_8250_25;
		}
	}
}
