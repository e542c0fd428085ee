using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// Whether an InOutInfo is an input or an output of its panel.
	/// </summary>
	[Serializable]
	public enum eInOutType : byte
	{
		Input,
		Output
	}
}
