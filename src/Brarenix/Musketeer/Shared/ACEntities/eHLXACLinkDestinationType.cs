namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// eHLXACLinkDestinationType: the values the server uses (this build's own numbering).
	/// </summary>
	public enum eHLXACLinkDestinationType
	{
		Camera = 0,
		Output = 1,
		Relay = 2,
		hlxACLNK_APBController = 3,
		hlxACLNK_APBGroup = 4,
		hlxACLNK_LinkCamera = 5,
	}
}
