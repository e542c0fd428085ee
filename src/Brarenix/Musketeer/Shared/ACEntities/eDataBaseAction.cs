namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// A maintenance action on the database.
	/// </summary>
	public enum eDataBaseAction
	{
	}
}
