namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// eOutputStatus: the command a link sends to its outputs (MainEngine.OnInputStatusChanged:
	/// 0 no change, 1 close, 3 open).
	/// </summary>
	public enum eOutputStatus
	{
		eOutputStatus_Close = 1,
		eOutputStatus_Open = 3,
	}
}
