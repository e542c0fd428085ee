namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// eReaderOperationType: the values the server uses (this build's own numbering).
	/// </summary>
	public enum eReaderOperationType
	{
		NormalActivity = 0,
	}
}
