/*
 * Base for panel messages, holding an id fixed at construction.
 */
namespace Brarenix.Musketeer.Server.Messages
{
    public abstract class PanelMessage
    {
        public int ID { get; private set; }

        protected PanelMessage(int id)
        {
            ID = id;
        }

    }
}
