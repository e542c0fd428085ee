using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.Messages.Common
{
	/// <summary>
	/// Gives a protocol message its queue priority. Lower values go to the panel first.
	/// </summary>
	public abstract class MessagesPriorityBase
	{
		public abstract short PriotityByCommand(AC215Commands command);

		public abstract short LinkedMessagePriority(eLinkedMessages message);
	}
}
