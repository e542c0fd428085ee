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

		/// <summary>
		/// The rules of a custom format.
		/// </summary>
		public ReaderFormatRuleInfo[] Formats = new ReaderFormatRuleInfo[0];

		/// <summary>
		/// Whether the format carries a facility (site) code.
		/// </summary>
		public bool bFasility;

		/// <summary>
		/// The largest values the format can carry; a card read above one is reported as wrong.
		/// </summary>
		public int iMaxFasility;

		public ulong iMaxCardID;

		public int iMaxFacilitySecond;

		public int iMaxIssueNumber;
	}
}
