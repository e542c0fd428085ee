namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// Controller models beyond eACType's names: the AC-825 as a whole (AC_8250_25).
	/// </summary>
	public enum eACTypeExtended : byte
	{
		eAC825Extended = eACType.AC_8250_25
	}
}
