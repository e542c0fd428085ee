namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// Reserved ids of entities.
	/// </summary>
	public static class BaseEntities
	{
		/// <summary>
		/// The access group the server gives automatically to a user it takes away access from
		/// (a visitor disabled on leaving): the engine denies its members.
		/// </summary>
		public const int iAUTO_GROUP = 1000000;
	}
}
