namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// The processor of an AC-825 panel, reported at payload offset 32 of its firmware answer by
	/// firmware 20945 and later. Ac825Network keeps 255 (NotReported) for older firmware and for a
	/// byte it doesn't know.
	/// </summary>
	public enum MCU_Type_AC825
	{
		NotReported = 255
	}
}
