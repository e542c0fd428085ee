using System;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;

namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The panels of the networks.
	/// </summary>
	public class PanelsDB : BaseDB<PanelsDB>
	{
		protected override string[] Schema
		{
			get { return new[] { EntityTable("Panels", "IdNetwork INTEGER NOT NULL") }; }
		}

		/// <summary>
		/// The panel of this id, or null.
		/// </summary>
		public BasePanelInfo GetPanelsById(int id)
		{
			return SelectById<BasePanelInfo>("Panels", id);
		}

		/// <summary>
		/// A panel was operated by hand (doors, outputs) from a client.
		/// </summary>
		public event EventHandler<EntityEventArgs> PanelManualOperate;

		/// <summary>
		/// A panel was asked to test its connection.
		/// </summary>
		public event EventHandler<EntityEventArgs> PanelTested;

		/// <summary>
		/// A search for a panel's extensions was asked for by hand.
		/// </summary>
		public event EventHandler<EntityEventArgs> _evManualExtensionSearch;
	}
}
