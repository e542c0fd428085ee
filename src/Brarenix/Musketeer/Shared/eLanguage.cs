using System;

namespace Brarenix.Musketeer.Shared
{
	/// <summary>
	/// The languages of the server's texts; each value is the language's culture id (LCID).
	/// </summary>
	[Serializable]
	public enum eLanguage
	{
		English = 1033
	}
}
