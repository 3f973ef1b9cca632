// Stand-in for the game (RoR2): the character select screen's skill strips (text only, no drawing).
using System.Collections.Generic;
using System.Linq;
using RoR2.Skills;
using UnityEngine;

namespace RoR2.UI
{
    public partial class CharacterSelectController : MonoBehaviour
    {
        public partial struct StripDisplayData
        {
            public bool enabled;
            public Color primaryColor;
            public Sprite icon;
            public string titleString;
            public string descriptionString;
            public string keywordString;
            public string actionName;
        }

        public SurvivorDef currentSurvivorDef;
        // What each strip finally showed, in order (filled by RebuildStrip after every hook ran).
        public readonly List<StripDisplayData> builtStrips = new List<StripDisplayData>();
        public readonly List<RectTransform> strips = new List<RectTransform>();

        // Fills one strip with its data; hooks (On.RoR2.UI.CharacterSelectController.RebuildStrip) run around it.
        public void RebuildStrip(RectTransform skillStrip, StripDisplayData stripDisplayData)
        {
            On.RoR2.UI.CharacterSelectController.InvokeRebuildStrip(RebuildStripOriginal, this, skillStrip, stripDisplayData);
        }

        /// <summary>
        /// Only the strip's active state and object name are set here, and the data is recorded in
        /// builtStrips; the game's RebuildStrip also fills the strip's icon, colours and title and
        /// description labels, so no UI elements are filled in this stub.
        /// </summary>
        private static void RebuildStripOriginal(CharacterSelectController self, RectTransform skillStrip, StripDisplayData data)
        {
            if (skillStrip)
            {
                skillStrip.gameObject.SetActive(data.enabled);
                skillStrip.gameObject.name = "SkillStrip " + data.titleString;
            }
            self.builtStrips.Add(data);
        }

        // The data of each strip for a survivor: the passive (when enabled), then one per skill slot shown
        // in character select (first variant of its family: icon, name, description, keywords).
        public static List<StripDisplayData> GetStripDisplayData(SurvivorDef survivorDef)
        {
            var list = new List<StripDisplayData>();
            GameObject bodyPrefab = survivorDef ? survivorDef.bodyPrefab : null;
            if (!bodyPrefab)
            {
                return list;
            }
            Color color = survivorDef.primaryColor;
            SkillLocator locator = bodyPrefab.GetComponent<SkillLocator>();
            if (locator && locator.passiveSkill.enabled)
            {
                list.Add(new StripDisplayData
                {
                    enabled = true,
                    primaryColor = color,
                    icon = locator.passiveSkill.icon,
                    titleString = Language.GetString(locator.passiveSkill.skillNameToken),
                    descriptionString = Language.GetString(locator.passiveSkill.skillDescriptionToken),
                    keywordString = "",
                    actionName = "",
                });
            }
            string[] actions = { "PrimarySkill", "SecondarySkill", "UtilitySkill", "SpecialSkill" };
            int slot = 0;
            foreach (GenericSkill skill in bodyPrefab.GetComponents<GenericSkill>())
            {
                if (skill.hideInCharacterSelect)
                {
                    continue;
                }
                SkillFamily family = skill.skillFamily;
                SkillDef def = family && family.variants != null && family.variants.Length > 0 ? family.variants[0].skillDef : null;
                if (!def)
                {
                    continue;
                }
                string keywords = def.keywordTokens == null ? "" :
                    string.Join("\n\n", def.keywordTokens.Where(k => !string.IsNullOrEmpty(k)).Select(Language.GetString));
                list.Add(new StripDisplayData
                {
                    enabled = true,
                    primaryColor = color,
                    icon = def.icon,
                    titleString = Language.GetString(def.skillNameToken),
                    descriptionString = Language.GetString(def.skillDescriptionToken),
                    keywordString = keywords,
                    actionName = slot < actions.Length ? actions[slot] : "",
                });
                slot++;
            }
            return list;
        }

        // Stand-in for choosing a survivor: builds every strip through RebuildStrip and returns what they show.
        public List<StripDisplayData> RebuildSkillStrips(SurvivorDef survivorDef)
        {
            currentSurvivorDef = survivorDef;
            builtStrips.Clear();
            List<StripDisplayData> data = GetStripDisplayData(survivorDef);
            while (strips.Count < data.Count)
            {
                var stripObject = new GameObject("SkillStrip");
                stripObject.transform.SetParent(transform, false);
                strips.Add(stripObject.AddComponent<RectTransform>());
            }
            for (int i = 0; i < data.Count; i++)
            {
                RebuildStrip(strips[i], data[i]);
            }
            return new List<StripDisplayData>(builtStrips);
        }
    }
}
