using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// The level of the hours of a working day that a payment rate applies to: the regular hours, then
	/// the overtime levels in order.
	/// </summary>
	[Serializable]
	public enum eTAHourLevel
	{
		Regular,
		Overtime1,
		Overtime2,
		Overtime3
	}
}
