using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// A kind of credential (card, PIN, fingerprint, licence plate, …): its id is the credential
	/// type a card carries (CardInfo.CredentialType), its description the name shown in events.
	/// </summary>
	[Serializable]
	public class CredentialTypeInfo : BaseEntityInfo
	{
	}
}
