namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// Panel type an AC-825 reports in byte 7 of its firmware answer: the 825XL is the single-door
	/// model (value of PanelType.SingleDoor); any other type is a double panel.
	/// </summary>
	public enum AC825Panel_Type : byte
	{
		Panel_825XL = 2
	}
}
