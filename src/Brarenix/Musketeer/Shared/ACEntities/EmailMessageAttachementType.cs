namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// What an e-mail attachment holds.
	/// </summary>
	public enum EmailMessageAttachementType
	{
		File,
		Image
	}
}
