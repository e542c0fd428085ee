namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// eCardStatus: the values the server uses (this build's own numbering).
	/// </summary>
	public enum eCardStatus
	{
		Active = 0,
		Blocked = 1,
		Disable = 2,
		Enabled = 3,
		NoAccess = 4,
		ReferenceCard = 5,
		Unassigned = 6,
		UnassignedCard = 7,
	}
}
