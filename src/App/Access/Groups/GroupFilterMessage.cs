/*
 * Provides group helpers over InOutPanelInfo records. GroupMatcher tests a panel against one entry
 * of a shared group array, picked by index. A singleton offers two selectors that both return a
 * panel's IdInOutGroup.
 */
using System;
using Brarenix.Musketeer.Server.Messages.Protocol825;
using Brarenix.Musketeer.Shared.ACEntities;

namespace App.Access.Groups
{
    internal sealed class GroupFilterMessage : BaseAc825ProtocolMessage
    {
        private sealed class GroupList
        {
            public int[] Groups;
        }

        private sealed class GroupMatcher
        {
            public int GroupIndex;
            public GroupFilterMessage.GroupList GroupHolder;
            public Func<InOutPanelInfo, bool> GroupMatch;

            /// <summary>
            /// Compares against the group at GroupIndex, so GroupHolder and its array must be set
            /// and the index in range. For example, Groups {3, 7} and GroupIndex 1 match only
            /// panels in group 7.
            /// </summary>
            internal bool MatchesGroup(InOutPanelInfo io) => io.IdInOutGroup == GroupHolder.Groups[GroupIndex];
        }

        [Serializable]
        private sealed class InOutGroupSelectors
        {
            public static readonly GroupFilterMessage.InOutGroupSelectors SelectorInstance;

            public static Func<InOutPanelInfo, int> GroupIdSelector;

            public static Func<InOutPanelInfo, int> GroupIdProjector;

            static InOutGroupSelectors()
            {
                SelectorInstance = new GroupFilterMessage.InOutGroupSelectors();
            }

            internal int SelectGroupId(InOutPanelInfo info) => info.IdInOutGroup;

            internal int ProjectGroupId(InOutPanelInfo io) => io.IdInOutGroup;
        }
    }
}
