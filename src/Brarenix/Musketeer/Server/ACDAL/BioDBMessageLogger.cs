using Brarenix.Bio.Data;

namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The program's store of the terminal libraries' messages, as the terminal libraries get it
	/// from their service locator.
	/// </summary>
	public class BioDBMessageLogger : IBioDBMessageLogger
	{
	}
}
