/*
 * Supplies helpers for in/out group lookups on InOutPanelInfo. InOutGroupMatcher checks a panel
 * against the group stored at one index of a shared list. A static singleton exposes two
 * projections that both yield the panel's IdInOutGroup.
 */
using System;
using Brarenix.Musketeer.Server.Messages.Protocol825;
using Brarenix.Musketeer.Shared.ACEntities;

namespace App.Access.InOut
{
    internal sealed class InOutGroupMessage : BaseAc825ProtocolMessage
    {
        private sealed class InOutGroupList
        {
            public int[] Groups;
        }

        private sealed class InOutGroupMatcher
        {
            public int GroupIndex;
            public InOutGroupMessage.InOutGroupList GroupHolder;
            public Func<InOutPanelInfo, bool> GroupMatch;

            /// <summary>
            /// A null GroupHolder or an out-of-range GroupIndex throws. For example, with Groups
            /// {4, 9} and GroupIndex 0, only panels whose IdInOutGroup is 4 match.
            /// </summary>
            internal bool MatchesInOutGroup(InOutPanelInfo io) => io.IdInOutGroup == GroupHolder.Groups[GroupIndex];
        }

        [Serializable]
        private sealed class InOutSelectors
        {
            public static readonly InOutGroupMessage.InOutSelectors SelectorInstance;

            public static Func<InOutPanelInfo, int> GroupIdSelector;

            public static Func<InOutPanelInfo, int> GroupIdProjector;

            static InOutSelectors()
            {
                SelectorInstance = new InOutGroupMessage.InOutSelectors();
            }

            internal int SelectInOutGroupId(InOutPanelInfo io) => io.IdInOutGroup;

            internal int ProjectInOutGroupId(InOutPanelInfo io) => io.IdInOutGroup;
        }
    }
}
