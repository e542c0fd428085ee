namespace Brarenix.Musketeer.Shared.SharedResources.Resources
{
	/// <summary>
	/// The texts the server writes into system messages. The product's translated resources are
	/// not part of the project, so each text is its English form.
	/// </summary>
	public static class Strings
	{
		/// <summary>
		/// {0}: the version the database had, {1}: the version it has now.
		/// </summary>
		public static string strDatabase_upgraded_successfully_from
		{
			get { return "Database upgraded successfully from version {0} to version {1}"; }
		}

		/// <summary>
		/// The English text of a resource, by its name: the name without its "str" prefix.
		/// </summary>
		public static string GetEngByName(string name)
		{
			return name != null && name.StartsWith("str") ? name.Substring(3) : name;
		}
	}
}
