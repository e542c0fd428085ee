using Brarenix.Bio.Data;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The biometric terminals: the program's database service for the terminal libraries.
	/// </summary>
	public class BioDBService : BaseDB<BioDBService>, IBioDBService
	{
		protected override string[] Schema
		{
			get { return new[] { EntityTable("BioTerminals"), EntityTable("Fingerprints", "IdCard INTEGER NOT NULL") }; }
		}

		public TerminalInfo[] GetTerminals()
		{
			return Select<TerminalInfo>("BioTerminals");
		}

		/// <summary>
		/// The kind of a fingerprint credential (its description), empty when the card has none.
		/// </summary>
		public string GetFingerprintTypeByCardID(int idCard)
		{
			BaseEntityInfo[] found = Select<BaseEntityInfo>("Fingerprints", "IdCard = @p0", idCard);
			return found.Length > 0 ? found[0].tDesc : string.Empty;
		}
	}
}
