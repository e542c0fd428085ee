namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// Entities of the integrations (licence-plate inputs, credential types, …), kept by entity type.
	/// </summary>
	public class CommonDB : BaseDB<CommonDB>
	{
	}
}
