using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// The details of the company that runs the system, printed on reports.
	/// </summary>
	[Serializable]
	public class CompanyDetailsInfo : BaseEntityInfo
	{
		public string tCompanyName = string.Empty;

		public string tAddress = string.Empty;

		public string tPhone = string.Empty;

		public string tEmail = string.Empty;

		/// <summary>
		/// The company logo (an image file's bytes), null for none.
		/// </summary>
		public byte[] Logo;
	}
}
