namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// A card's state as CardInfo.wStatus holds it; enabled is eCardStatus.Enabled.
	/// </summary>
	public enum eUserStatus
	{
		Enabled = eCardStatus.Enabled
	}
}
