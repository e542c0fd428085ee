using System;
using System.Linq;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// A vehicle, known by its licence plate.
	/// </summary>
	[Serializable]
	public class VehicleInfo : BaseEntityInfo
	{
		public string tPlateNumber = string.Empty;

		public int IdVehicleType;

		/// <summary>
		/// The user the vehicle belongs to, 0 for none.
		/// </summary>
		public int UserId;

		public int AccessGroup;

		public string tUserFullName = string.Empty;

		/// <summary>
		/// Whether a recognised plate can be a vehicle's: it has letters or digits only (spaces and
		/// dashes allowed), and, when the reader names a plate format (a regular expression), matches it.
		/// </summary>
		public static bool ValidatePlate(string plate, string plateCode)
		{
			if (string.IsNullOrWhiteSpace(plate) || !plate.All(c => char.IsLetterOrDigit(c) || c == ' ' || c == '-'))
				return false;
			return string.IsNullOrEmpty(plateCode) || System.Text.RegularExpressions.Regex.IsMatch(plate, plateCode);
		}
	}
}
