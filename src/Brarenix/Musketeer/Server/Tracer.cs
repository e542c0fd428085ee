namespace Brarenix.Musketeer.Server
{
	/// <summary>
	/// The module name the networks give their log lines (RILCommonDebug's module argument).
	/// </summary>
	internal static class Tracer
	{
		internal const string TAG = "Server";
	}
}
