namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The wallets and event history of the guard-tour (DT) system, kept by entity type.
	/// </summary>
	public class DTWalletDB : BaseDB<DTWalletDB>
	{
	}
}
