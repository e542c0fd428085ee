using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// One rule of a custom card format: its type and its bytes.
	/// </summary>
	[Serializable]
	public class ReaderRuleDataInfo : BaseEntityInfo
	{
		/// <summary>
		/// The format rule (ReaderFormatRuleInfo) the data belong to.
		/// </summary>
		public int IdFormatRule;

		public byte eRuleType;

		public byte[] wByte = new byte[0];
	}
}
