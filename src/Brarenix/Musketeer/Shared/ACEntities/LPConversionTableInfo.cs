using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// The table a reader uses to turn the Wiegand code of a licence-plate credential back into
	/// the plate: the code is cut into chunks of NumberOfBits, and each chunk's value is looked
	/// up in the rows held in Data (JSON, an array of LPConversionTableRowItem).
	/// </summary>
	[Serializable]
	public class LPConversionTableInfo : BaseEntityInfo
	{
		public string Data;

		public int NumberOfBits;
	}
}
