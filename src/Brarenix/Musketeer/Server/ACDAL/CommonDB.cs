namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// Entities of the integrations (licence-plate inputs, credential types, …), kept by entity type.
	/// </summary>
	public class CommonDB : BaseDB<CommonDB>
	{
		/// <summary>
		/// Links between entities of two types (e.g. the inputs that trigger a plate camera).
		/// </summary>
		protected override string[] Schema
		{
			get
			{
				return new[]
				{
					"CREATE TABLE IF NOT EXISTS EntityLinks (EntityType TEXT NOT NULL, EntityId INTEGER NOT NULL, " +
						"OtherType TEXT NOT NULL, OtherId INTEGER NOT NULL, PRIMARY KEY (EntityType, EntityId, OtherType, OtherId))"
				};
			}
		}

		/// <summary>
		/// Every entity of a type, by id.
		/// </summary>
		public TInfo[] GetEntitys<TInfo>()
		{
			return Select<TInfo>(EntityTypeTable(typeof(TInfo)));
		}

		/// <summary>
		/// The entities of a type linked to the entity of another type with this id.
		/// </summary>
		public TInfo[] GetEntitiesByOtherEntityId<TInfo, TOther>(int otherId)
		{
			return Select<TInfo>(EntityTypeTable(typeof(TInfo)),
				"ID IN (SELECT EntityId FROM EntityLinks WHERE EntityType = @p0 AND OtherType = @p1 AND OtherId = @p2)",
				typeof(TInfo).Name, typeof(TOther).Name, otherId);
		}
	}
}
