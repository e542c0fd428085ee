namespace Brarenix.Musketeer.Shared.ACCSInterface
{
	/// <summary>
	/// A hosted service, or a set of them, that can be started, stopped and restarted
	/// (Wcf_Hosting and each of its hosted services).
	/// </summary>
	public interface IHostHandling
	{
		void StartHosting();

		void StopHosting();

		void RestartService();
	}
}
