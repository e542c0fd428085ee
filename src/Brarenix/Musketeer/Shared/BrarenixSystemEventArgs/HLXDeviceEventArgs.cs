using System;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Shared.BrarenixSystemEventArgs
{
	/// <summary>
	/// What an HLX panel answered (HlxNetwork): the command, what was read (a parsed copy of the panel, its status, its signal levels), and a copy of the panel as it was before.
	/// </summary>
	[Serializable]
	public class HLXDeviceEventArgs : EventArgs
	{
		public HLXDeviceEventArgs(eHlxCommands command, BaseEntityInfo entity, AbstractHlxPanelInfo previousState)
		{
			Command = command;
			Entity = entity;
			PreviousState = previousState;
		}

		public eHlxCommands Command { get; private set; }

		public BaseEntityInfo Entity { get; private set; }

		/// <summary>
		/// The panel before this answer, or null.
		/// </summary>
		public AbstractHlxPanelInfo PreviousState { get; private set; }
	}
}
