using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The operators. A password is kept only as a salted SHA-256 hash, in real columns beside the operator; reads never hand it back.
	/// </summary>
	public class OperatorsDB : BaseDB<OperatorsDB>
	{
		protected override string[] Schema
		{
			get { return new[] { EntityTable("Operators", "Salt BLOB NOT NULL", "Hash BLOB NOT NULL") }; }
		}

		public override int GetFreeID()
		{
			return FreeId("Operators");
		}

		private static byte[] Hash(byte[] salt, string password)
		{
			byte[] text = Encoding.UTF8.GetBytes(password ?? string.Empty);
			using (SHA256 sha = SHA256.Create())
				return sha.ComputeHash(salt.Concat(text).ToArray());
		}

		/// <summary>
		/// Stores an operator with the hash of a password, without the password itself.
		/// </summary>
		private int Save(OperatorInfo info, byte[] salt, byte[] hash)
		{
			string password = info.tPassword;
			info.tPassword = string.Empty;
			try
			{
				return Save("Operators", info, "Salt", salt, "Hash", hash);
			}
			finally
			{
				info.tPassword = password;
			}
		}

		private int SaveWithPassword(OperatorInfo info)
		{
			var salt = new byte[16];
			using (var random = RandomNumberGenerator.Create())
				random.GetBytes(salt);
			return Save(info, salt, Hash(salt, info.tPassword));
		}

		/// <summary>
		/// The operator id when pass is its password, null otherwise (or when there is no such operator).
		/// </summary>
		public OperatorInfo CheckPassword(string pass, int id)
		{
			var rows = Query(r => new { Salt = (byte[])r["Salt"], Hash = (byte[])r["Hash"], Data = (byte[])r["Data"] },
				"SELECT Salt, Hash, Data FROM Operators WHERE ID = @p0", id);
			if (rows.Count == 0 || !Hash(rows[0].Salt, pass).SequenceEqual(rows[0].Hash))
				return null;
			return (OperatorInfo)Deserialize(rows[0].Data);
		}

		public OperatorInfo GetOperatorById(int id)
		{
			return SelectById<OperatorInfo>("Operators", id);
		}

		public OperatorInfo[] GetOperators()
		{
			return Select<OperatorInfo>("Operators");
		}

		/// <summary>
		/// Stores a new operator with its password (tPassword); returns its id.
		/// </summary>
		public int InsertOperator(OperatorInfo info)
		{
			info.ID = 0;
			return SaveWithPassword(info);
		}

		/// <summary>
		/// Updates an operator; its password too when pass is set, else the stored one stays.
		/// </summary>
		public void UpdateOperator(OperatorInfo info, bool pass)
		{
			if (pass)
			{
				if (GetOperatorById(info.ID) == null)
					throw new ArgumentException("No operator " + info.ID);
				SaveWithPassword(info);
				return;
			}
			var rows = Query(r => new { Salt = (byte[])r["Salt"], Hash = (byte[])r["Hash"] }, "SELECT Salt, Hash FROM Operators WHERE ID = @p0", info.ID);
			if (rows.Count == 0)
				throw new ArgumentException("No operator " + info.ID);
			Save(info, rows[0].Salt, rows[0].Hash);
		}

		public void DeleteOperator(int id)
		{
			Delete("Operators", "ID = @p0", id);
		}
	}
}
