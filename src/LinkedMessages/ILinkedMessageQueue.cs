using Brarenix.Musketeer.Server.Messages.Protocol;
using Brarenix.Musketeer.Shared.ACEntities;

namespace LinkedMessages
{
    /// <summary>
    /// Interface for linked message.
    /// </summary>
    /// <typeparam name="TMessage">The type of messages.</typeparam>
    internal interface ILinkedMessageQueue<TMessage>
        where TMessage : BaseAcProtocolMessage
    {
        /// <summary>
        /// Gets the value of has linked messages.
        /// </summary>
        /// <value>The value of has messages.</value>
        bool HasMessages { get; }

        /// <summary>
        /// Gets the message number.
        /// </summary>
        /// <value>The message number.</value>
        int MessageNumber { get; }

        /// <summary>
        /// Gets the infos.
        /// </summary>
        /// <value>The infos.</value>
        BaseEntityInfo[] Infos { get; }

        /// <summary>
        /// Adds the message.
        /// </summary>
        /// <param name="msg">The message.</param>
        void AddMessage(TMessage msg);

        /// <summary>
        /// Pops the linked message.
        /// </summary>
        /// <returns>Returns TMessage.</returns>
        TMessage PopLinkedMessage();

        /// <summary>
        /// Pushes to top linked message.
        /// </summary>
        /// <param name="msg">The message.</param>
        void PushToTopLinkedMessage(TMessage msg);
    }
}
