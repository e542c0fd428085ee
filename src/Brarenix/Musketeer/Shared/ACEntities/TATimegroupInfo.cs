using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// A time-attendance group: users who keep one schedule and clock in and out at the group's readers.
	/// </summary>
	[Serializable]
	public class TATimegroupInfo : BaseEntityInfo
	{
		public int IdSchedule;

		/// <summary>
		/// The users of the group.
		/// </summary>
		public int[] IdUsers = new int[0];
	}
}
