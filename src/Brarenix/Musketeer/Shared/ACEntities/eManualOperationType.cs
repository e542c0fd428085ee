namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// eManualOperationType: the values the server uses (this build's own numbering).
	/// </summary>
	public enum eManualOperationType
	{
		NoChange = 0,
	}
}
