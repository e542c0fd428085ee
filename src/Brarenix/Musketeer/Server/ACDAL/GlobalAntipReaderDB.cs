using System;
using System.Collections.Generic;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;

namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// Global anti-passback: the readers of an access area marked as a global anti-passback zone
	/// (AccAreaInfo.IsGlobalAp, its readers in AreaReaders) keep a user from passing twice the same
	/// way, whatever panel and network each reader is on.
	/// </summary>
	public class GlobalAntipReaderDB : BaseDB<GlobalAntipReaderDB>
	{
		/// <summary>
		/// A reader refuses the user.
		/// </summary>
		private const byte BLOCKED = 1;

		/// <summary>
		/// A reader lets the user pass.
		/// </summary>
		private const byte FREED = 2;

		/// <summary>
		/// What a user's passage at a reader changes at the other readers of the global
		/// anti-passback zones the reader is in: each reader that leads the same way (in or out)
		/// now refuses the user, each that leads the other way lets it pass. Each entry names the
		/// reader's network, panel and number and the user's slot in that panel; none when the
		/// reader is in no such zone or the user or reader does not exist.
		/// </summary>
		public IEnumerable<GlobalAntipUserSlotInfo> CheckGlobalAnitpassback(int idrdr, int idusr)
		{
			var result = new List<GlobalAntipUserSlotInfo>();
			ReaderInfo passed = ReaderDB.Instance.GetReaderById(idrdr);
			if (passed == null || idusr <= 0)
				return result;
			IEnumerable<int> readers = AccAreaDB.Instance.GetAccessArea()
				.Where(a => a.IsGlobalAp && a.AreaReaders.Any(r => r.IdReader == idrdr))
				.SelectMany(a => a.AreaReaders.Select(r => r.IdReader))
				.Where(id => id != idrdr)
				.Distinct();
			foreach (int id in readers)
			{
				ReaderInfo reader = ReaderDB.Instance.GetReaderById(id);
				BasePanelInfo panel = reader == null ? null : PanelsDB.Instance.GetPanelsById(reader.IdPanel);
				if (panel == null)
					continue;
				result.Add(new GlobalAntipUserSlotInfo
				{
					NetworkId = panel.IdNetwork,
					PanelIdHardware = panel.IdHardware,
					ReaderNum = reader.wReader,
					UserSlot = SlotDB.Instance.GetSlotUserById(idusr, panel.ID),
					Blocked = reader.bReaderOut == passed.bReaderOut ? BLOCKED : FREED,
					Created = DateTime.Now
				});
			}
			return result;
		}
	}
}
