/*
 * Declares a message type with no body on the Protocol825 base.
 */
using Brarenix.Musketeer.Server.Messages.Protocol825;

namespace App.Access.Schedules
{
    internal sealed class ScheduleMessage : BaseAc825ProtocolMessage
    {
    }
}
