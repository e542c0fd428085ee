using System;
using System.Collections.Generic;
using System.Linq;
using Mono.Data.Sqlite;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;

namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The download rows: what is still to be sent to each panel.
	/// </summary>
	public class DownloadDB : BaseDB<DownloadDB>
	{
		/// <summary>
		/// A download row was written.
		/// </summary>
		public event EventHandler<EntityEventArgs> DownloadInserted;

		/// <summary>
		/// One row a job: the network, panel and command in columns to select and delete by, the
		/// time it was written, and the whole job serialized. Ids only grow, so the id of a message
		/// still on its way never names a newer row.
		/// </summary>
		protected override string[] Schema
		{
			get
			{
				return new[]
				{
					"CREATE TABLE IF NOT EXISTS Downloads (ID INTEGER PRIMARY KEY AUTOINCREMENT, IdNetwork INTEGER NOT NULL, " +
						"IdPanel INTEGER NOT NULL, Command INTEGER NOT NULL, Created INTEGER NOT NULL, Data BLOB NOT NULL)",
					"CREATE INDEX IF NOT EXISTS DownloadsByPanel ON Downloads (IdPanel)"
				};
			}
		}

		private List<DownloadInfo> Read(string where, params object[] values)
		{
			return Query(r =>
			{
				var info = (DownloadInfo)Deserialize((byte[])r["Data"]);
				info.ID = Convert.ToInt32(r["ID"]);
				info.IdNetwork = Convert.ToInt32(r["IdNetwork"]);
				info.IdPanel = Convert.ToInt32(r["IdPanel"]);
				return info;
			}, "SELECT ID, IdNetwork, IdPanel, Data FROM Downloads WHERE " + where + " ORDER BY ID", values);
		}

		/// <summary>
		/// The jobs whose command is named by filter (part of one of the command's names, any
		/// case), by id; every job when filter is empty.
		/// </summary>
		public IEnumerable<DownloadInfo> GetDownloads(string filter)
		{
			List<DownloadInfo> all = Read("1=1");
			if (string.IsNullOrEmpty(filter))
				return all;
			return all.Where(d => CommandNames[d.eCommand].Any(n => n.IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0)).ToList();
		}

		/// <summary>
		/// Every name of each command byte (AC215Commands gives one byte several names).
		/// </summary>
		private static readonly ILookup<AC215Commands, string> CommandNames =
			Enum.GetNames(typeof(AC215Commands)).ToLookup(n => (AC215Commands)Enum.Parse(typeof(AC215Commands), n));

		/// <summary>
		/// The number of jobs GetDownloads(filter) returns.
		/// </summary>
		public int GetDownloadsNumber(string filter)
		{
			if (string.IsNullOrEmpty(filter))
				return Convert.ToInt32(Scalar("SELECT COUNT(*) FROM Downloads"));
			return GetDownloads(filter).Count();
		}

		public DownloadInfo[] GetDownloadsByCommand(int pnlid, AC215Commands command)
		{
			return Read("IdPanel = @p0 AND Command = @p1", pnlid, (int)command).ToArray();
		}

		public DownloadInfo[] GetDownloadsByNetwork(int net)
		{
			return Read("IdNetwork = @p0", net).ToArray();
		}

		/// <summary>
		/// The first count jobs of a panel, oldest first.
		/// </summary>
		public DownloadInfo[] GetDownloadsPerPanelByCount(int idpan, int count)
		{
			return Read("ID IN (SELECT ID FROM Downloads WHERE IdPanel = @p0 ORDER BY ID LIMIT @p1)", idpan, count).ToArray();
		}

		/// <summary>
		/// The number of jobs of each panel that has any.
		/// </summary>
		public Dictionary<int, int> GetSumDownloadsPerPanel()
		{
			return Query(r => new KeyValuePair<int, int>(Convert.ToInt32(r["IdPanel"]), Convert.ToInt32(r["Number"])),
				"SELECT IdPanel, COUNT(*) AS Number FROM Downloads GROUP BY IdPanel").ToDictionary(k => k.Key, v => v.Value);
		}

		public bool GetDownloadsExistsByNetwork(int IdNetwork)
		{
			return Scalar("SELECT 1 FROM Downloads WHERE IdNetwork = @p0 LIMIT 1", IdNetwork) != null;
		}

		/// <summary>
		/// Writes a job and raises DownloadInserted with it.
		/// </summary>
		public void InsertDownload(DownloadInfo info)
		{
			InsertDownloads(new[] { info });
		}

		/// <summary>
		/// Writes jobs in one transaction, gives each its id, and raises DownloadInserted once with
		/// them all (EntityEventArgs.entArr; id: the network of the first).
		/// </summary>
		internal void InsertDownloads(IList<DownloadInfo> infos)
		{
			if (infos.Count == 0)
				return;
			using (SqliteConnection con = Open())
			using (SqliteTransaction tx = con.BeginTransaction())
			{
				foreach (DownloadInfo info in infos)
				{
					info.ID = 0;
					Execute(con, "INSERT INTO Downloads (IdNetwork, IdPanel, Command, Created, Data) VALUES (@p0, @p1, @p2, @p3, @p4)",
						info.IdNetwork, info.IdPanel, (int)info.eCommand, info.dtCreated.Ticks, Serialize(info));
					using (SqliteCommand cmd = Command(con, "SELECT last_insert_rowid()", new object[0]))
						info.ID = Convert.ToInt32(cmd.ExecuteScalar());
				}
				tx.Commit();
			}
			DownloadInserted?.Invoke(this, new EntityEventArgs(infos.Cast<BaseEntityInfo>().ToArray(), infos[0].IdNetwork));
		}

		/// <summary>
		/// Writes the jobs of a change of a panel: each gets the panel's network and id. Nothing is
		/// written for a panel that is not stored or belongs to no network, nor for a job the panel
		/// has pending already (same command, record and value), since the network builds the
		/// message from the database when it sends it.
		/// </summary>
		internal DownloadInfo[] InsertPanelDownloads(int idPanel, params DownloadInfo[] jobs)
		{
			BasePanelInfo panel = PanelsDB.Instance.GetPanelsById(idPanel);
			if (panel == null || panel.IdNetwork == 0)
				return new DownloadInfo[0];
			List<DownloadInfo> pending = Read("IdPanel = @p0", idPanel);
			var write = new List<DownloadInfo>();
			foreach (DownloadInfo job in jobs)
			{
				job.IdNetwork = panel.IdNetwork;
				job.IdPanel = panel.ID;
				if (pending.Concat(write).Any(d => d.eCommand == job.eCommand && d.IdRecord == job.IdRecord && d.iTemp1 == job.iTemp1))
					continue;
				write.Add(job);
			}
			InsertDownloads(write);
			return write.ToArray();
		}

		/// <summary>
		/// Puts each job under the network its panel belongs to now (panels move between networks),
		/// and deletes the jobs of panels that are gone; for one network's jobs, or all when netid
		/// is -1.
		/// </summary>
		public void UpdateDownloadData(int netid)
		{
			Dictionary<int, int> networkOfPanel = PanelsDB.Instance.GetPanels().ToDictionary(p => p.ID, p => p.IdNetwork);
			List<DownloadInfo> rows = netid == -1 ? Read("1=1") : Read("IdNetwork = @p0", netid);
			using (SqliteConnection con = Open())
			using (SqliteTransaction tx = con.BeginTransaction())
			{
				foreach (DownloadInfo row in rows)
				{
					int net;
					if (!networkOfPanel.TryGetValue(row.IdPanel, out net))
						Execute(con, "DELETE FROM Downloads WHERE ID = @p0", row.ID);
					else if (net != row.IdNetwork)
					{
						row.IdNetwork = net;
						Execute(con, "UPDATE Downloads SET IdNetwork = @p0, Data = @p1 WHERE ID = @p2", net, Serialize(row), row.ID);
					}
				}
				tx.Commit();
			}
		}

		public void DeleteDownload(int id)
		{
			Delete("Downloads", "ID = @p0", id);
		}

		public void DeleteDownloadByPanel(int id)
		{
			Delete("Downloads", "IdPanel = @p0", id);
		}

		public void DeleteDownloadByNetwork(int id)
		{
			Delete("Downloads", "IdNetwork = @p0", id);
		}

		/// <summary>
		/// Deletes the jobs written before dtDate.
		/// </summary>
		public void DeleteDownloadsOlderThanDate(DateTime dtDate)
		{
			Delete("Downloads", "Created < @p0", dtDate.Ticks);
		}
	}
}
