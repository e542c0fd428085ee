/*
 * A singleton holds a pair of entry helpers used to pick out cards. One reports whether a card
 * entry holds a card, and the other returns that card's info.
 */
using System;
using Brarenix.Musketeer.Server.Messages.Protocol825;
using Brarenix.Musketeer.Shared.ACEntities;

namespace App.Access.Cards
{
    internal sealed class CardAccessMessage : BaseAc825ProtocolMessage
    {
        [Serializable]
        private sealed class CardSelectors
        {
            public static readonly CardAccessMessage.CardSelectors CardInstance;

            public static Func<Cards2.CardEntry, bool> HasCardPredicate;

            public static Func<Cards2.CardEntry, CardInfo> CardInfoSelector;

            static CardSelectors()
            {
                CardInstance = new CardAccessMessage.CardSelectors();
            }

            /// <summary>
            /// True only when the entry's Card is non-null, so filtering with it before
            /// SelectCardInfo never yields null.
            /// </summary>
            internal bool HasCardInfo(Cards2.CardEntry entry) => entry.Card != null;

            internal CardInfo SelectCardInfo(Cards2.CardEntry entry) => entry.Card;
        }
    }
}
