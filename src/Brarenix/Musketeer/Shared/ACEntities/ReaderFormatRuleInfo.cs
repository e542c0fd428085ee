using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// A rule of a custom card format (ReaderFormatInfo); its data are ReaderRuleDataInfo.
	/// </summary>
	[Serializable]
	public class ReaderFormatRuleInfo : BaseEntityInfo
	{
		public int IdReaderFormat;
	}
}
