namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// eOutputStatus: the values the server uses (this build's own numbering).
	/// </summary>
	public enum eOutputStatus
	{
		eOutputStatus_Close = 0,
		eOutputStatus_Open = 1,
	}
}
