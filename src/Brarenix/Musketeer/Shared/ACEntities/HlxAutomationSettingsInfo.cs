using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	[Serializable]
	public class HlxAutomationSettingsInfo : BaseEntityInfo
	{
	}
}
