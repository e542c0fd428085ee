namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// Base of the link-source codes of readers: reader n (1-based) is source ACReader + n, so
	/// reader 1 is 16, as the AC-825 link download counts reader sources from 16.
	/// </summary>
	public enum eHardwareType : byte
	{
		ACReader = 15
	}
}
