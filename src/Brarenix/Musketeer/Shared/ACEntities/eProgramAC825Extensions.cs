namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// The outcome of programming an AC-825 extension (BasePanelInfo.wStatusManual).
	/// </summary>
	public enum eProgramAC825Extensions : byte
	{
		Success,
		Warning,
		Failed,
		eFail
	}
}
