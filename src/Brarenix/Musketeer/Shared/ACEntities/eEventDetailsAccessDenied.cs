/*
 * Names the detail of an access decision, whether accepted or denied, as a plain int enum. Its
 * thirty members hold the values 0 to 29, one each, in ordinal name order, with no aliases.
 */
namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// eEventDetailsAccessDenied: the values the server uses (this build's own numbering).
	/// </summary>
	public enum eEventDetailsAccessDenied
	{
		ACCEPTED_BY_ACL_AND_CASINO_JETON = 0,
		ACCEPTED_BY_ACL_AND_NO_PASSBACK = 1,
		ACCEPT_WITHOUT_DELAY = 2,
		ACCEPT_WITH_DELAY = 3,
		ACL_NO_ACCESS = 4,
		ADE_CardInvalidTZ = 5,
		ADE_CardUnknown = 6,
		ADE_CardUnknown2 = 7,
		ADE_LongCardUnknown = 8,
		ADE_RealCardUnknown = 9,
		ANTIPASSBACK_NO_ENTRY = 10,
		ANTIPASSBACK_NO_EXIT = 11,
		ANTIPASSBACK_TIMEOUT = 12,
		BMS_ANTIPASSBACK = 13,
		CARD_PASSBACK = 14,
		CARD_WITH_PASS = 15,
		CARPARKING_SUB_GROUP = 16,
		CASINO_JETON = 17,
		INCORRECT_DESTINATION = 18,
		INCORRECT_READER_SITE = 19,
		LIMIT_PASS_BACK = 20,
		LIMP_MODE = 21,
		NOT_LIMIT_PASS_BACK = 22,
		NO_ACCESS = 23,
		PASS_BACK_ANTI_PASS_BACK = 24,
		PIN_WITH_PASS = 25,
		REGISTERED_TO_WRONG_DIRECTION = 26,
		SubReasonERROR = 27,
		SubReasonNoEntitesFound = 28,
		/// <summary>
		/// Every value is written out, so a new member needs an unused number of its own, 30 or
		/// above, to keep each number naming one member.
		/// </summary>
		SubReasonTimeZone = 29,
	}
}
