using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// A custom card format of a reader, made of rules.
	/// </summary>
	[Serializable]
	public class ReaderFormatInfo : BaseEntityInfo
	{
		public int wNumberOfBytes;

		public eAuxTypeReaderFormat eAuxType;

		public ReaderRuleDataInfo[] Rules = new ReaderRuleDataInfo[0];
	}
}
