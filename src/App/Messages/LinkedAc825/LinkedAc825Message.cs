/*
 * Declares a sealed subclass of the 825 protocol's LinkedMessage that adds no members.
 */
using Brarenix.Musketeer.Server.Messages.Protocol825;

namespace App.Messages.LinkedAc825
{
    internal sealed class LinkedAc825Message : LinkedMessage
    {
    }
}
