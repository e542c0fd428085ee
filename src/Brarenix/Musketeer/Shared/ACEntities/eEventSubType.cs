namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// eEventSubType: the values the server uses (this build's own numbering).
	/// </summary>
	public enum eEventSubType
	{
		DuressModeAccessGranted = 0,
		NoAccess = 1,
		NoAccessDueReaderTimeZone = 2,
		RTEConcurrentMode = 3,
		iReader = 4,
	}
}
