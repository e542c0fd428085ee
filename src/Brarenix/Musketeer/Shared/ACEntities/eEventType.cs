namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// eEventType: the values the server uses (this build's own numbering).
	/// </summary>
	public enum eEventType
	{
		Area = 0,
		System_Event_Z200 = 1,
		eEvent_InputClosed = 2,
		eEvent_InputOpened = 3,
		eEvent_InputShunted = 4,
		eevt_InOutStateActive = 5,
		eevt_InOutStateNormal = 6,
		eevt_InOutStateObstruction = 7,
		iLogCardSnapshot = 8,
	}
}
