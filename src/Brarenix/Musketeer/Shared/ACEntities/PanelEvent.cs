namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// PanelEvent: the values the server uses (this build's own numbering). The codes that bound the
	/// access events at a reader are those of their categories (eEventCategory: 17 the first
	/// granted, 35 the last denied), as the event types they are compared with.
	/// </summary>
	public enum PanelEvent
	{
		CardEventCategory = 0,
		DoorEventCategory = 1,
		EventCodeAccessGrantedCardOrPinPlusReader = 17,
		EventCodeDoorSensorDisconnected = 3,
		EventCodeDuress = 4,
		EventCodeEnterPinOnKeypad = 5,
		EventCodeMaskedCardDeniedNoAccess = 35,
		PCAccessEventCategory = 7,
	}
}
