namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// eLinkSource: the values the server uses (this build's own numbering).
	/// </summary>
	public enum eLinkSource
	{
		FIRST_INPUT = 0,
	}
}
