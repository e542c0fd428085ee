using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// The company solution the server runs as: the software name it signs its own messages with.
	/// </summary>
	[Serializable]
	public class CompanySolutionInfo
	{
		/// <summary>
		/// The name of the software, as the assembly's product name.
		/// </summary>
		public string tSoftwareName = AxTraxNGAssemblyInfo.AssemblyProduct;
	}
}
