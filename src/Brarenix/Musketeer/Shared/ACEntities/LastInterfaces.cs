namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// The kinds of entity the facade's generic calls are asked about.
	/// </summary>
	public enum LastInterfaces
	{
		Input,
		Output,
		Doors,
		Reader,
		Panels
	}
}
