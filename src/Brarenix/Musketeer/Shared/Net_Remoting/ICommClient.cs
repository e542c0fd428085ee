namespace Brarenix.Musketeer.Shared.Net_Remoting
{
	/// <summary>
	/// A client of the server's events: an object of the client (a MarshalByRefObject on the
	/// client's own Remoting channel) that registers with CommServer and is called for each event.
	/// </summary>
	public interface ICommClient
	{
		void OnEvent(RemotingMessage message);
	}
}
