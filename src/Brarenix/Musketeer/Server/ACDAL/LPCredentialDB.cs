using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The licence plates used as credentials, by the card that carries them, and the conversion
	/// tables of the readers that read them.
	/// </summary>
	public class LPCredentialDB : BaseDB<LPCredentialDB>
	{
		protected override string[] Schema
		{
			get
			{
				return new[]
				{
					EntityTable("LPCredentials", "ACCardID INTEGER NOT NULL"),
					EntityTable("LPConversionTables", "ReaderID INTEGER NOT NULL")
				};
			}
		}

		public LPCredentialInfo GetLPCredentialInfoByACCardID(int acCardId)
		{
			LPCredentialInfo[] found = Select<LPCredentialInfo>("LPCredentials", "ACCardID = @p0", acCardId);
			return found.Length > 0 ? found[0] : null;
		}

		public LPConversionTableInfo GetLPConversionTableByReaderID(int readerId)
		{
			LPConversionTableInfo[] found = Select<LPConversionTableInfo>("LPConversionTables", "ReaderID = @p0", readerId);
			return found.Length > 0 ? found[0] : null;
		}
	}
}
