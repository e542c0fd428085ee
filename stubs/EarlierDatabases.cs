// Stand-in for the readers of the databases of the server's two earlier formats, which the
// server imports (BackupDB.DoImportEarlierDBAS525 / DoImportEarlierDBAxTraxNG).
// Those databases are kept in formats of their own that no package served here reads. This
// stand-in reads a database of either product kept as a DataSet XML file (DataSet.WriteXml with
// its schema): one table per table of the earlier database, with its columns and rows. The
// server's own import code decides which tables and columns it takes.
using System;
using System.Data;
using System.IO;
using System.Linq;

namespace EarlierDatabases
{
	/// <summary>
	/// An open database of an earlier product, read table by table.
	/// </summary>
	public sealed class EarlierDatabaseReader : IDisposable
	{
		private readonly DataSet data = new DataSet();

		/// <summary>
		/// Opens the database file; a missing or unreadable file throws.
		/// </summary>
		public EarlierDatabaseReader(string path)
		{
			if (!File.Exists(path))
				throw new FileNotFoundException("The database file does not exist.", path);
			data.ReadXml(path, XmlReadMode.ReadSchema);
		}

		/// <summary>
		/// The names of the tables of the database.
		/// </summary>
		public string[] TableNames
		{
			get { return data.Tables.Cast<DataTable>().Select(t => t.TableName).ToArray(); }
		}

		/// <summary>
		/// The rows of a table, or null when the database has no such table.
		/// </summary>
		public DataTable ReadTable(string name)
		{
			return data.Tables.Contains(name) ? data.Tables[name] : null;
		}

		public void Dispose()
		{
			data.Dispose();
		}
	}
}
