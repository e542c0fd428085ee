using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// A department of users.
	/// </summary>
	[Serializable]
	public class DepartmentInfo : BaseEntityInfo
	{
		/// <summary>
		/// A department of visitors rather than of employees.
		/// </summary>
		public bool bVisitor;
	}
}
