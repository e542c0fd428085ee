namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// eLinkDestination: the values the server uses (this build's own numbering).
	/// </summary>
	public enum eLinkDestination
	{
		eLinkDest_Panel = 0,
	}
}
