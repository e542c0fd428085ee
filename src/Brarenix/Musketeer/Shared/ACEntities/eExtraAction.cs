namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// eExtraAction: the values the server uses (this build's own numbering).
	/// </summary>
	public enum eExtraAction
	{
		ExportFilteredVistorList = 0,
		ExportVisitors = 1,
	}
}
