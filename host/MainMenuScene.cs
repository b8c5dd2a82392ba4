/*
 * Builds the main menu's object tree in code. A MainMenu root gets a PC button group, a mobile
 * resume group and a tutorial group, then the game-mode, options, save and how-to-play screens,
 * each stored in the fields their scripts read. Buttons are made through MenuKit, which names each
 * child and binds a tap to a method name on a target script. The tables above drive the repeated
 * parts: GameModeSelections gives one selector per entry, and HelpChapters gives one chapter
 * button and one registered chapter prefab per entry. BuildMainMenu is the entry point; it calls
 * the other builders and ends with AddPersistentObjects.
 */
using UnityEngine;
using Vietnam.UI;

namespace VietnamHost
{
    public static partial class Scenes
    {
        /// <summary>The address the Manual button opens.</summary>
        public const string ManualURL = "https://example.com/manual";

        /// <summary>The How to Play chapters: (name, page count); chapter i loads "HowToPlayChapter" + i.</summary>
        private static readonly (string Name, int Pages)[] HelpChapters =
        {
            ("Getting Started", 3),
            ("Units", 2),
            ("Missions", 2),
        };

        /// <summary>
        /// Each SelectionComponent of GameModeSelect with its option labels, in the order of the
        /// enum (or of the index formula) it selects.
        /// </summary>
        private static readonly (string Name, string[] Labels)[] GameModeSelections =
        {
            ("Difficulty", new[] { "EASY", "HARD", "ELITE" }),                          // GameSettings.AISetting
            ("Jungle", new[] { "NORMAL", "DENSE", "EXTREME" }),                          // JungleSettings
            ("Weather", new[] { "CLEAR", "MILD", "SEVERE", "TORRENTIAL", "TYPHOON" }),   // WeatherSettings
            ("StartingPP", new[] { "5000", "7500", "10000", "12500", "15000" }),         // index * 2500 + 5000
            ("VillageHMMode", new[] { "FIXED", "RANDOM" }),                              // HMMode
            ("StartingHM", new[] { "45", "50", "55", "60" }),                            // index * 5 + 45
            ("VictoryMode", new[] { "DEFAULT", "H&M" }),                                 // VictorySetting
            ("StartingUnits", new[] { "FIXED", "RANDOM" }),                              // StartingUnits
            ("AltDefeat", new[] { "OFF", "ON" }),                                        // index 1 is on
            ("GameDuration", new[] { "30", "45", "60", "75" }),                          // index * 15 + 30
        };

        private static void BuildMainMenu()
        {
            // Every other screen hangs off this MainMenu, either as a child of its object or
            // through the fields set below.
            MainMenu menu = Root<MainMenu>("MainMenu");
            menu.ManualURL = ManualURL;

            menu.PCMain = MenuKit.Group(menu.gameObject, "PCMain");
            // Each button stores the last argument as the method name called on menu when it is
            // tapped, so these strings must match MainMenu's method names.
            MenuKit.Button(menu.PCMain, "NewGame", "NEW GAME", menu, "NewGame");
            MenuKit.Button(menu.PCMain, "LoadGame", "LOAD GAME", menu, "LoadGame");
            MenuKit.Button(menu.PCMain, "Tutorial", "TUTORIAL", menu, "TutorialPage");
            MenuKit.Button(menu.PCMain, "Help", "HOW TO PLAY", menu, "Help");
            MenuKit.Button(menu.PCMain, "Options", "OPTIONS", menu, "Options");
            MenuKit.Button(menu.PCMain, "Uniform", "UNIFORM", menu, "Uniform");
            MenuKit.Button(menu.PCMain, "Manual", "MANUAL", menu, "Manual");
            MenuKit.Button(menu.PCMain, "Quit", "QUIT", menu, "Quit");

            // Resume (continue the last game) sits in the mobile group, which the menu hides on the PC.
            menu.MobileContinueMain = MenuKit.Group(menu.gameObject, "MobileContinueMain");
            MenuKit.Button(menu.MobileContinueMain, "Resume", "RESUME", menu, "Resume");

            menu.PCTutorialGroup = MenuKit.Group(menu.gameObject, "PCTutorialGroup");
            MenuKit.Button(menu.PCTutorialGroup, "Training", "TRAINING", menu, "Training");
            MenuKit.Button(menu.PCTutorialGroup, "TutorialBack", "BACK", menu, "Back");

            // Only the game-mode screen is built as a child of the menu object; the options, save
            // and how-to-play screens each come from their own Root call.
            menu.GameMode = BuildGameModeSelect(menu);
            menu.OptionsMenu = BuildOptionsMenu();
            menu.SaveMenu = BuildSaveMenu();
            menu.HowToPlay = BuildHowToPlay();

            AddPersistentObjects();
        }

        private static GameModeSelect BuildGameModeSelect(MainMenu menu)
        {
            GameModeSelect select = MenuKit.Add<GameModeSelect>(menu.gameObject, "GameModeSelect");
            GameObject root = select.gameObject;
            // The three mode toggles call methods on the GameModeSelect, not on the MainMenu.
            select.Normal = MenuKit.Control<UIStateToggleBtn>(root, "Normal", "NORMAL", select, "NormalClick");
            select.Veteran = MenuKit.Control<UIStateToggleBtn>(root, "Veteran", "VETERAN", select, "VeteranClick");
            select.Custom = MenuKit.Control<UIStateToggleBtn>(root, "Custom", "CUSTOM", select, "CustomClick");

            foreach ((string name, string[] labels) in GameModeSelections)
            {
                // The child is named from the table entry, so "Weather" becomes "WeatherSelect"
                // with children "WeatherLeft", "Weather" and "WeatherRight".
                SelectionComponent selection = MenuKit.Add<SelectionComponent>(root, name + "Select");
                // The arrows get no tap target here, unlike the menu buttons.
                selection.LeftButton = MenuKit.Button(selection.gameObject, name + "Left", "<", null, null);
                // The centre label starts on the first option, so an entry with an empty label
                // array would throw here.
                selection.CenterLabel = MenuKit.Label(selection.gameObject, name, labels[0]);
                selection.RightButton = MenuKit.Button(selection.gameObject, name + "Right", ">", null, null);
                selection.Labels = labels;
                // Type.GetField(string) finds only public fields, so each table name must exactly
                // match a public GameModeSelect field of type SelectionComponent. A missing name
                // returns null, and SetValue then throws.
                typeof(GameModeSelect).GetField(name).SetValue(select, selection);
            }

            // The difficulty score label starts empty.
            select.DifficultyValue = MenuKit.Label(root, "DifficultyScore", "");
            // Start and Back on this screen call the MainMenu, not the GameModeSelect.
            MenuKit.Button(root, "Start", "START", menu, "StartClick");
            MenuKit.Button(root, "GameModeBack", "BACK", menu, "Back");
            return select;
        }

        private static OptionsMenu BuildOptionsMenu()
        {
            OptionsMenu options = Root<OptionsMenu>("OptionsMenu");
            GameObject root = options.gameObject;
            // The slider and the toggle get a label but no tap target. Only Apply and Cancel below
            // call OptionsMenu methods.
            options.VolumeSlider = MenuKit.Control<UISlider>(root, "VolumeSlider", "VOLUME", null, null);
            options.MissionCycleToggle = MenuKit.Control<UIStateToggleBtn>(root, "MissionCycle", "MISSION CYCLE", null, null);
            MenuKit.Button(root, "Apply", "APPLY", options, "Apply");
            MenuKit.Button(root, "Cancel", "CANCEL", options, "Cancel");
            return options;
        }

        private static SaveMenu BuildSaveMenu()
        {
            SaveMenu saves = Root<SaveMenu>("SaveMenu");
            GameObject root = saves.gameObject;
            saves.ScrollList = MenuKit.Add<UIScrollList>(root, "ScrollList");
            saves.Slider = MenuKit.Add<UISlider>(root, "Slider");

            saves.LoadGroup = MenuKit.Group(root, "LoadGroup");
            // Load and Save both call ActionClick. Each sits in its own group, so the two groups
            // can be shown apart.
            UIButton load = MenuKit.Button(saves.LoadGroup, "Load", "LOAD", saves, "ActionClick");
            saves.SaveGroup = MenuKit.Group(root, "SaveGroup");
            UIButton save = MenuKit.Button(saves.SaveGroup, "Save", "SAVE", saves, "ActionClick");
            saves.NameEntry = MenuKit.Add<UITextField>(saves.SaveGroup, "NameEntry");
            saves.NameEntry.spriteText = MenuKit.Label(saves.NameEntry.gameObject, "Label", "");
            // The order is fixed: index 0 is the Load button and index 1 is the Save button.
            saves.ActionButtons = new[] { load, save };
            saves.DeleteButton = MenuKit.Button(root, "Delete", "DELETE", saves, "DeleteClick");
            // Close is bound to BackgroundTap, the same method that tapping the background would
            // use.
            MenuKit.Button(root, "Close", "CLOSE", saves, "BackgroundTap");

            // One list-item prefab is built, with a toggle button and a label, and stored as
            // ItemPrefab.
            SaveMenuItem item = Engine.CreatePrefab("SaveMenuItem").AddComponent<SaveMenuItem>();
            item.ItemButton = MenuKit.Add<UIStateToggleBtn>(item.gameObject, "ItemButton");
            item.Label = MenuKit.Label(item.ItemButton.gameObject, "Label", "");
            saves.ItemPrefab = item;
            return saves;
        }

        private static HowToPlay BuildHowToPlay()
        {
            HowToPlay help = Root<HowToPlay>("HowToPlay");
            GameObject root = help.gameObject;

            help.ChapterSelectRoot = MenuKit.Group(root, "ChapterSelectRoot");
            // Chapters and ChapterButtons are parallel arrays sized from HelpChapters, so index i
            // in both refers to the same chapter.
            help.Chapters = new HowToPlayChapterInfo[HelpChapters.Length];
            help.ChapterButtons = new AutoSpriteControlBase[HelpChapters.Length];
            for (int i = 0; i < HelpChapters.Length; i++)
            {
                // The loop index is zero-based but the prefab names are one-based: i = 0 gives
                // "HowToPlayChapter1" and i = 2 gives "HowToPlayChapter3".
                string prefabName = "HowToPlayChapter" + (i + 1);
                help.Chapters[i] = new HowToPlayChapterInfo { ChapterPrefabName = prefabName, Name = HelpChapters[i].Name };
                help.ChapterButtons[i] = MenuKit.Button(help.ChapterSelectRoot, "Chapter" + (i + 1), HelpChapters[i].Name.ToUpperInvariant(), null, null);
                // The prefab is registered under the same name stored in ChapterPrefabName, so a
                // lookup by that name reaches this generated chapter.
                Engine.RegisterResource(prefabName, HelpChapterPrefab(prefabName, HelpChapters[i].Name, HelpChapters[i].Pages));
            }
            MenuKit.Button(help.ChapterSelectRoot, "HelpClose", "CLOSE", help, "CloseButton");

            help.ChapterRoot = MenuKit.Group(root, "ChapterRoot");
            // PageRoot is nested inside ChapterRoot, so it sits within the chapter view.
            help.PageRoot = MenuKit.Group(help.ChapterRoot, "PageRoot").transform;
            help.Body = MenuKit.Label(help.ChapterRoot, "Body", "");
            // Point sets a world position, placing the page-dot centre at (0, -0.4, 0).
            help.DotCenter = MenuKit.Point(help.ChapterRoot, "DotCenter", 0, -0.4f);
            help.DotPrefab = Engine.CreatePrefab("Dot").AddComponent<UIStateToggleBtn>();
            // Back, Next and Close in the chapter view all call HowToPlay methods. Close uses the
            // same CloseButton method as the chapter-select Close.
            MenuKit.Button(help.ChapterRoot, "PageBack", "BACK", help, "Back");
            MenuKit.Button(help.ChapterRoot, "Next", "NEXT", help, "Next");
            MenuKit.Button(help.ChapterRoot, "ChapterClose", "CLOSE", help, "CloseButton");
            return help;
        }

        /// <summary>A chapter prefab: a HowToPlayChapter whose pages carry no art, only their body text.</summary>
        private static GameObject HelpChapterPrefab(string prefabName, string chapterName, int pages)
        {
            // A separate prefab object is made for each chapter, with one HowToPlayPage child per
            // page.
            HowToPlayChapter chapter = Engine.CreatePrefab(prefabName).AddComponent<HowToPlayChapter>();
            chapter.Pages = new HowToPlayPage[pages];
            for (int p = 0; p < pages; p++)
            {
                chapter.Pages[p] = MenuKit.Add<HowToPlayPage>(chapter.gameObject, "Page" + (p + 1));
                // The body text is built from the table: ("Units", 2) gives "Units, page 1 of 2"
                // and "Units, page 2 of 2".
                chapter.Pages[p].BodyText = chapterName + ", page " + (p + 1) + " of " + pages;
            }
            return chapter.gameObject;
        }
    }
}
