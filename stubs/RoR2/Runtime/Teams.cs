// Stand-in for the game (RoR2): teams, team masks, team components and filters.
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public enum TeamIndex : sbyte
    {
        None = -1,
        Neutral = 0,
        Player = 1,
        Monster = 2,
        Lunar = 3,
        Void = 4,
        Count = 5
    }

    public partial struct TeamMask
    {
        public byte a;

        public static readonly TeamMask none = default;
        public static readonly TeamMask all = new TeamMask { a = (1 << (int)TeamIndex.Count) - 1 };

        public bool HasTeam(TeamIndex teamIndex)
        {
            return teamIndex >= 0 && teamIndex < TeamIndex.Count && (a & (1 << (int)teamIndex)) != 0;
        }

        public void RemoveTeam(TeamIndex teamIndex)
        {
            if (teamIndex >= 0 && teamIndex < TeamIndex.Count) a &= (byte)~(1 << (int)teamIndex);
        }

        public static TeamMask AllExcept(TeamIndex teamIndex)
        {
            TeamMask mask = all;
            mask.RemoveTeam(teamIndex);
            return mask;
        }

        // Every team but the given one (no friendly fire).
        public static TeamMask GetUnprotectedTeams(TeamIndex teamIndex) => AllExcept(teamIndex);
    }

    public partial class TeamComponent : MonoBehaviour
    {
        static readonly List<TeamComponent>[] members = NewMemberLists();

        [SerializeField]
        public TeamIndex _teamIndex = TeamIndex.None;
        bool listed;

        public TeamIndex teamIndex
        {
            get => _teamIndex;
            set
            {
                if (_teamIndex == value) return;
                Unlist();
                _teamIndex = value;
                if (isActiveAndEnabled) List();
            }
        }

        static List<TeamComponent>[] NewMemberLists()
        {
            var lists = new List<TeamComponent>[(int)TeamIndex.Count];
            for (int i = 0; i < lists.Length; i++) lists[i] = new List<TeamComponent>();
            return lists;
        }

        void OnEnable() => List();

        void OnDisable() => Unlist();

        void List()
        {
            if (listed || _teamIndex < 0 || _teamIndex >= TeamIndex.Count) return;
            members[(int)_teamIndex].Add(this);
            listed = true;
        }

        void Unlist()
        {
            if (!listed) return;
            members[(int)_teamIndex].Remove(this);
            listed = false;
        }

        public static TeamIndex GetObjectTeam(GameObject gameObject)
        {
            if (!gameObject) return TeamIndex.None;
            TeamComponent team = gameObject.GetComponent<TeamComponent>();
            if (team) return team.teamIndex;
            TeamFilter filter = gameObject.GetComponent<TeamFilter>();
            return filter ? filter.teamIndex : TeamIndex.None;
        }
    }

    public partial class TeamFilter : MonoBehaviour
    {
        [SerializeField]
        public TeamIndex _teamIndex = TeamIndex.None;

        public TeamIndex teamIndex
        {
            get => _teamIndex;
            set => _teamIndex = value;
        }
    }
}
