namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// eHLXPanelType: the values the server uses (this build's own numbering).
	/// </summary>
	public enum eHLXPanelType
	{
		PRO16 = 0,
		Plug210 = 1,
	}
}
