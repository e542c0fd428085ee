namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// Access groups with a fixed meaning rather than a stored group (this build's own values, none
	/// of them a stored group's id).
	/// </summary>
	public enum eSpecialAccesGroup
	{
		/// <summary>Passes at any time, at any camera.</summary>
		AlwaysOpen = -1,
	}
}
