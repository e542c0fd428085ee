namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// eRuleType: the values the server uses (this build's own numbering).
	/// </summary>
	public enum eRuleType
	{
		Wiegand4OEM = 0,
	}
}
