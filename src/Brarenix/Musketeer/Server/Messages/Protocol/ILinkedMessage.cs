using Brarenix.Musketeer.Shared.ACEntities;
using System.Collections.Generic;
using System.Linq;

namespace Brarenix.Musketeer.Server.Messages.Protocol
{
    /// <summary>
    /// Represents a message of several agregated ones.
    /// </summary>
    internal interface ILinkedMessage<TMessage> where TMessage : BaseAcProtocolMessage
    {
        /// <summary>
        /// Checks if there are more messages in the list
        /// </summary>
        bool HasMessages { get; }
        /// <summary>
        /// Returns the number of messaes that are currently in the list
        /// </summary>
        int MessageNumber { get; }
        /// <summary>
        /// Returns all information about all linked messages
        /// </summary>
        BaseEntityInfo[] Infos { get; }
        /// <summary>
        /// Add a new message to the end of the list
        /// </summary>
        void AddMessage(TMessage msg);
        /// <summary>
        /// Extracts the top Linked Message from the Linked Message List
        /// </summary>
        TMessage PopLinkedMessage();
        /// <summary>
        /// Puts a Linked Message back on top of the Linked Message List
        /// </summary>
        /// <param name="msg"></param>
        void PushToTopLinkedMessage(TMessage msg);
    }
}
