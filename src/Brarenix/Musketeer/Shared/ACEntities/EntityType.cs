using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// The kind of entity a change notice is about.
	/// </summary>
	[Serializable]
	public enum EntityType
	{
		AccessArea,
		CarParkingUserGroup,
		Network,
		Panel,
		Door,
		Reader,
		Input,
		Output,
		InputGroup,
		PanelFilter,

		/// <summary>
		/// The settings of an HLX panel (auto-arming, automation, central station, communication).
		/// </summary>
		HlxSettings,

		HlxPanel,
		HikVisionCamera
	}
}
