using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// A reader at an entrance or exit of an access area.
	/// </summary>
	[Serializable]
	public class AreaReaderInfo : BaseEntityInfo
	{
		public int IdReader;

		/// <summary>
		/// The panel the reader belongs to.
		/// </summary>
		public int IdPanel;

		/// <summary>
		/// Whether the reader is at an exit of the area (an entrance otherwise).
		/// </summary>
		public bool bExit;

		public int IdAccessArea;
	}
}
