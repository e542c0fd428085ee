namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// PanelEvent: the values the server uses (this build's own numbering).
	/// </summary>
	public enum PanelEvent
	{
		CardEventCategory = 0,
		DoorEventCategory = 1,
		EventCodeAccessGrantedCardOrPinPlusReader = 2,
		EventCodeDoorSensorDisconnected = 3,
		EventCodeDuress = 4,
		EventCodeEnterPinOnKeypad = 5,
		EventCodeMaskedCardDeniedNoAccess = 6,
		PCAccessEventCategory = 7,
	}
}
