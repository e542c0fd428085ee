using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// The make of a camera, which tells which camera table its id belongs to.
	/// </summary>
	[Serializable]
	public enum eCameraType
	{
		Vitrax,
		HikVision,
		Dahua
	}
}
