using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// A user as the older client programs read it; the server no longer serves it.
	/// </summary>
	[Serializable]
	public class Employee
	{
	}
}
