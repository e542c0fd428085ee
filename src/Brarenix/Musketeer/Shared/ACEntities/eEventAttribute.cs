namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// eEventAttribute: the values the server uses (this build's own numbering).
	/// </summary>
	public enum eEventAttribute
	{
		CanvasCardBlock = 0,
		CanvasCardDisabled = 1,
		CanvasCardNotAssign = 2,
		CarParkMessage = 3,
	}
}
