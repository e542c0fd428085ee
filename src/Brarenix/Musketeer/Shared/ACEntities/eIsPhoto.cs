namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// eIsPhoto: the values the server uses (this build's own numbering).
	/// </summary>
	public enum eIsPhoto
	{
		NoPhoto = 0,
	}
}
