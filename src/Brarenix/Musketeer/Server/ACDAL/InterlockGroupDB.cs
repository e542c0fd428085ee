using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The interlock groups: doors of which only one may be open at a time.
	/// </summary>
	public class InterlockGroupDB : BaseDB<InterlockGroupDB>
	{
		/// <summary>
		/// The smallest id from 1 that no interlock group holds yet.
		/// </summary>
		public override int GetFreeID()
		{
			return GetFreeID<InterlockGroupInfo>();
		}

		public InterlockGroupInfo[] GetInterlockGroups()
		{
			return Select<InterlockGroupInfo>(EntityTypeTable(typeof(InterlockGroupInfo)));
		}

		/// <summary>
		/// The interlock group of this id, or null.
		/// </summary>
		public InterlockGroupInfo GetInterlockGroupByID(int id)
		{
			return SelectById<InterlockGroupInfo>(EntityTypeTable(typeof(InterlockGroupInfo)), id);
		}
	}
}
