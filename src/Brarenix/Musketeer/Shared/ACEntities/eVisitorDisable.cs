namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// eVisitorDisable: the values the server uses (this build's own numbering).
	/// </summary>
	public enum eVisitorDisable
	{
		AccessGroup = 0,
		Block = 1,
		BlockCard = 2,
		DeleteCard = 3,
		RemoveFromGroup = 4,
		Unassign = 5,
	}
}
