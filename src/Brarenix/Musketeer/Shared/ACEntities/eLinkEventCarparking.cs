namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// eLinkEventCarparking: the car-park events of a link, numbered after those of eEventType, so
	/// that an alarm's sub-type (the event of its link) names one or the other.
	/// </summary>
	public enum eLinkEventCarparking
	{
		INPUT_CARPARKING_FULL_STATUS_CHANGED = 9,
		INPUT_CARPARKING_INCORRECT_PASSAGE_STATUS_CHANGED = 10,
		INPUT_CARPARKING_SPACES_STATUS_CHANGED = 11,
	}
}
