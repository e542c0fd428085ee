namespace Brarenix.Musketeer.Server.Messages.Common
{
	/// <summary>
	/// The controller-type flags of a frame; Undefined until a network sets them.
	/// </summary>
	public enum AcTypeCode : byte
	{
		Undefined = 0
	}
}
