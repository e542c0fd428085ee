/*
 * Nothing is value zero, so it is the default of an unset field.
 */
using Brarenix.Musketeer.Server.Messages;

namespace Brarenix.Musketeer.Server
{
    internal enum ModemCommand
    {
        Nothing,
        Initialize,
        Connect,
        Disconnect,
    }
}
