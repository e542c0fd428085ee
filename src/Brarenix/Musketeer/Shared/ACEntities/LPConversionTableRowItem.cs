namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// One row of a licence-plate conversion table: the character a chunk value stands for.
	/// </summary>
	public class LPConversionTableRowItem
	{
		public int ValueDecimal { get; set; }

		public string Character { get; set; }
	}
}
