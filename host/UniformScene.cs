/*
 * Builds the Uniform scene from code: a DecorationsMenu root with its scroll list, slider, name
 * tag, name entry group, back button and list item prefab, and a Uniform root whose decorations
 * each stand for one achievement. Decoration makes every worn item, giving it an achievement ID, a
 * world position and a SpriteText label. Row and Line make the anchor points that the medal, merit
 * and line arrangers get along with their items. The five tables above decide which decorations
 * exist and in what order; persistent objects are added last.
 */
using System.Linq;
using UnityEngine;
using Vietnam.GameSystems;
using Vietnam.UI;

namespace VietnamHost
{
    public static partial class Scenes
    {
        /// <summary>The rank insignia, one per level of the "rank" achievement (level 1 first).</summary>
        private static readonly string[] RankInsignia = { "1LT", "CPT", "MAJ", "LTC", "COL", "BG", "MG", "LTG", "GEN", "GA" };

        /// <summary>Medals on the left breast, in their order of precedence: (achievement, label).</summary>
        private static readonly (string Id, string Label)[] UniformMedals =
        {
            (Achievements.MoH, "MOH"), (Achievements.DSC, "DSC"), (Achievements.DSM, "DSM"), (Achievements.SS, "SS"),
            (Achievements.DFC, "DFC"), (Achievements.BSM, "BSM"), (Achievements.PH, "PH"), (Achievements.AM, "AM"),
            (Achievements.POWM, "POW"), (Achievements.NDSM, "NDSM"), (Achievements.AFEM, "AFEM"), (Achievements.VSM, "VSM"),
            (Achievements.RVGC, "RVGC"), (Achievements.RVCM, "RVCM"),
        };

        /// <summary>Unit citations on the right breast; the air assault badge tops them when there is room.</summary>
        private static readonly (string Id, string Label)[] UniformMerits =
        {
            (Achievements.PresCitation, "PUC"), (Achievements.ArmyMeritCitation, "MUC"), (Achievements.ArmySuperiorCitation, "ASUC"),
            (Achievements.ArmyVietnamCitation, "AVC"), (Achievements.RVCAC, "RVCAC"),
        };

        /// <summary>Qualification badges in a line under the ribbons.</summary>
        private static readonly (string Id, string Label)[] UniformBadges =
        {
            (Achievements.MarksmanInf, "MARKSMAN INF"), (Achievements.MarksmanArt, "MARKSMAN ART"), (Achievements.MarksmanMech, "MARKSMAN MECH"),
            (Achievements.MarksmanArmour, "MARKSMAN ARM"), (Achievements.Ordinance, "ORDNANCE"), (Achievements.FieldMedical, "FIELD MEDICAL"),
            (Achievements.Competency, "COMPETENCY"), (Achievements.LeaderInsignia, "LEADER"),
        };

        /// <summary>Tabs and cords on the shoulder, in a line.</summary>
        private static readonly (string Id, string Label)[] UniformTabs =
        {
            (Achievements.SpecialForces, "SPECIAL FORCES"), (Achievements.Lanyard, "LANYARD"), (Achievements.ForeignService, "FOREIGN SERVICE"),
            (Achievements.DrillInstructor, "DRILL INSTRUCTOR"), (Achievements.GeneralStaff, "GENERAL STAFF"), (Achievements.Pathfinder, "PATHFINDER"),
        };

        private static void BuildUniform()
        {
            // The menu component is passed to each button below along with the name of one of its
            // methods.
            DecorationsMenu menu = Root<DecorationsMenu>("DecorationsMenu");
            GameObject root = menu.gameObject;
            menu.ScrollList = MenuKit.Add<UIScrollList>(root, "ScrollList");
            menu.Slider = MenuKit.Add<UISlider>(root, "Slider");
            // The name tag is the label of a button that asks for the name again.
            menu.NameTag = MenuKit.Button(root, "NameTag", "", menu, "GetName").GetComponentInChildren<SpriteText>();
            // Groups the text field and its OK button under one object, apart from the rest of the
            // menu.
            menu.NameEntryRoot = MenuKit.Group(root, "NameEntryRoot");
            menu.TextEntry = MenuKit.Add<UITextField>(menu.NameEntryRoot, "TextEntry");
            MenuKit.Button(menu.NameEntryRoot, "NameOK", "OK", menu, "CommitName");
            MenuKit.Button(root, "Back", "BACK", menu, "Back");

            // The list item is a prefab, not a scene root, so it stays out of Roots and out of the
            // scene-wide wiring pass; its labels and progress icon are set here by hand.
            DecorationsItem item = Engine.CreatePrefab("DecorationsItem").AddComponent<DecorationsItem>();
            item.Name = MenuKit.Label(item.gameObject, "Name", "");
            item.Subtitle = MenuKit.Label(item.gameObject, "Subtitle", "");
            item.ProgressIcon = MenuKit.Add<UIProgressBar>(item.gameObject, "ProgressIcon");
            menu.ItemPrefab = item;

            GameObject uniform = Root("Uniform");

            // Rank: insignia k shows while the rank level is k (at least k, and not k + 1).
            GameObject rank = MenuKit.Group(uniform, "Rank");
            // Ten insignia cover levels 1 to 10; the last one, GA, gets no negative condition, so
            // nothing hides it at level 10 or above.
            for (int level = 1; level <= RankInsignia.Length; level++)
            {
                // For level 3 this makes Rank3, labelled MAJ, with RequiredLevel 3 and
                // NegativeRequiredLevel 4; all ten share the point (0.3, 0.7).
                AchievementItemController insignia = Decoration(rank, "Rank" + level, Achievements.Rank, RankInsignia[level - 1], 0.3f, 0.7f);
                insignia.RequiredLevel = level;
                if (level < RankInsignia.Length)
                {
                    insignia.NegativeAchievementID = Achievements.Rank;
                    insignia.NegativeRequiredLevel = level + 1;
                }
            }

            AchievementItemArranger medals = MenuKit.Add<AchievementItemArranger>(uniform, "Medals");
            // Each medal's object is named after its achievement ID, and every one starts at
            // (-0.3, 0.3).
            medals.Items = UniformMedals.Select(m => (MonoBehaviour)Decoration(medals.gameObject, m.Id, m.Id, m.Label, -0.3f, 0.3f)).ToArray();
            // Row capacities 3 + 3 + 4 + 4 sum to 14, one slot for each entry of UniformMedals.
            medals.Rows = new[]
            {
                Row(medals.gameObject, 1, 3, -0.4f, -0.2f, 0.4f),
                Row(medals.gameObject, 2, 3, -0.4f, -0.2f, 0.35f),
                Row(medals.gameObject, 3, 4, -0.45f, -0.15f, 0.3f),
                Row(medals.gameObject, 4, 4, -0.45f, -0.15f, 0.25f),
            };

            MeritItemArranger merits = MenuKit.Add<MeritItemArranger>(uniform, "Merits");
            merits.Items = UniformMerits.Select(m => (MonoBehaviour)Decoration(merits.gameObject, m.Id, m.Id, m.Label, 0.3f, 0.3f)).ToArray();
            merits.AirAssault = Decoration(merits.gameObject, Achievements.AirAssault, Achievements.AirAssault, "AIR ASSAULT", 0.3f, 0.3f);
            // Two rows of three give six slots, which is the five citations plus the air assault
            // badge.
            merits.Rows = new[]
            {
                Row(merits.gameObject, 1, 3, 0.2f, 0.4f, 0.4f),
                Row(merits.gameObject, 2, 3, 0.2f, 0.4f, 0.35f),
            };

            // Badges get eight positions from x = -0.45 to 0.25 at y = 0.1; tabs get six from
            // -0.25 to 0.25 at y = 0.6.
            Line(uniform, "Badges", UniformBadges, -0.45f, 0.1f, 0.1f);
            Line(uniform, "Tabs", UniformTabs, -0.25f, 0.1f, 0.6f);

            AddPersistentObjects();
        }

        /// <summary>A decoration worn on the uniform: shown when its achievement has reached level 1 (by default).</summary>
        private static AchievementItemController Decoration(GameObject parent, string name, string achievement, string label, float x, float y)
        {
            AchievementItemController decoration = MenuKit.Add<AchievementItemController>(parent, name);
            decoration.AchievementID = achievement;
            // This is the world position, so these coordinates hold whatever the parent's
            // placement.
            decoration.transform.position = new Vector3(x, y, 0);
            // The label sits on the decoration's own object rather than on a child.
            decoration.gameObject.AddComponent<SpriteText>().Text = label;
            return decoration;
        }

        /// <summary>
        /// number only names the points, as in Row2Left and Row2Right; both edge points share y, so
        /// each row is level.
        /// </summary>
        private static ArrangementRow Row(GameObject parent, int number, int items, float left, float right, float y)
        {
            return new ArrangementRow
            {
                NumItems = items,
                EdgeElement1 = MenuKit.Point(parent, "Row" + number + "Left", left, y),
                EdgeElement2 = MenuKit.Point(parent, "Row" + number + "Right", right, y),
            };
        }

        /// <summary>A line of decorations with one position each, hidden when none is earned.</summary>
        private static void Line(GameObject parent, string name, (string Id, string Label)[] decorations, float x, float step, float y)
        {
            AchievementItemLinearArranger line = MenuKit.Add<AchievementItemLinearArranger>(parent, name);
            line.HideAllIfNoAwards = true;
            // Each decoration starts at the line's x and 0.1 below its y.
            line.Items = decorations.Select(d => (MonoBehaviour)Decoration(line.gameObject, d.Id, d.Id, d.Label, x, y - 0.1f)).ToArray();
            // Position i is at x + step * i: for the badges, i = 7 gives -0.45 + 0.7 = 0.25, named
            // Position8.
            line.Positions = decorations.Select((d, i) => MenuKit.Point(line.gameObject, "Position" + (i + 1), x + step * i, y)).ToArray();
        }
    }
}
