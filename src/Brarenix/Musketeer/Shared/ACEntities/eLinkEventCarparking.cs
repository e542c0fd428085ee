namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// eLinkEventCarparking: the values the server uses (this build's own numbering).
	/// </summary>
	public enum eLinkEventCarparking
	{
		INPUT_CARPARKING_FULL_STATUS_CHANGED = 0,
		INPUT_CARPARKING_INCORRECT_PASSAGE_STATUS_CHANGED = 1,
		INPUT_CARPARKING_SPACES_STATUS_CHANGED = 2,
	}
}
