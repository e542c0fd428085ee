namespace Brarenix.Musketeer.Server.Messages.Common
{
	/// <summary>
	/// The destination system byte of a controller frame. It holds the panel's door type
	/// (Protocol.PanelType) once the network stamps it; until then it is Undefined.
	/// </summary>
	public enum ChannelMode : byte
	{
		Undefined = 0
	}
}
