using System.Diagnostics;
using UnityEngine;
using Vietnam.GameSystems;
using Vietnam.UI;
using Debug = UnityEngine.Debug;

// This UI element implements the how to play screen
namespace Vietnam.UI
{

    /// <summary>
    /// Browser for How to Play: a chapter list, and inside a chapter one page at a time with one
    /// navigation dot per page. ScreenId indexes the current chapter's Pages.
    /// </summary>
    public class HowToPlay : MonoBehaviour
    {
        // Sprite text for displaying the body
        public SpriteText Body;
        // Prefab for navigational dot
        public UIStateToggleBtn DotPrefab;
        // Center of dot object
        public Transform DotCenter;
        // Info on chapters in the How to Play
        public HowToPlayChapterInfo[] Chapters;
        // Buttons for Chapters in the How to Play
        public AutoSpriteControlBase[] ChapterButtons;
        // The UI root item for the chapter selection elements
        public GameObject ChapterSelectRoot;
        // The UI root item for the chapter elements
        public GameObject ChapterRoot;
        // Root object for the help pages of the current chapter
        public Transform PageRoot;
        // Amount of space between dots
        public float DotSpacing = 0.05f;

        // ID of current screen
        private int ScreenId;
        // Current UI object with navigational dots
        private UIStateToggleBtn[] Dots;
        // Instance of current chapter as it's placed in hierarchy
        private HowToPlayChapter CurrentChapter;

        public void Show()
        {
            gameObject.SetActive(true);
            // Show the first screen
            ScreenId = 0;
            // Also closes a chapter that was still open when the screen was last hidden.
            BackToMainScreen();
        }

        // Show the specified chapter
        public void ShowChapter(HowToPlayChapter Chapter)
        {
            Audio.SoundBank.PlaySound("UIImportantClick", Vector3.zero);

            // If we're currently in a chapter, close it
            if (CurrentChapter != null)
            {
                // Return to chapter selection screen
                BackToMainScreen();
            }

            // Create an instance of the chapter and put it in the hierarchy
            CurrentChapter = Instantiate(Chapter);
            // The chapter is placed at PageRoot's origin whatever transform the prefab had.
            CurrentChapter.transform.parent = PageRoot;
            CurrentChapter.transform.localPosition = Vector3.zero;
            CurrentChapter.transform.localRotation = Quaternion.identity;

            // Construct appropriate navigation dots
            CreateDots(CurrentChapter.Pages.Length);

            // Move to first page
            ScreenId = 0;
            // ShowPage also swaps from the chapter list to the chapter view.
            ShowPage();
        }

        // Hide the screen
        public void Hide()
        {
            gameObject.SetActive(false);
        }

        // Return to the chapter selection screen
        public void BackToMainScreen()
        {
            // If there's an active instance of a chapter in the hierarchy
            if (CurrentChapter != null)
            {
                // Delete it
                Destroy(CurrentChapter.gameObject);
                // Frees the chapter prefab loaded through Resources.Load once nothing references
                // it any more.
                Resources.UnloadUnusedAssets();

                // Dots belong to the closed chapter and are rebuilt by the next ShowChapter.
                ClearAllDots();
                CurrentChapter = null;
            }

            ChapterSelectRoot.SetActive(true);
            ChapterRoot.SetActive(false);
        }

        public void CloseButton()
        {
            Audio.SoundBank.PlaySound("UIImportantClick", Vector3.zero);

            if(CurrentChapter != null)
            {
                // If there's a current chapter, return to main screen
                BackToMainScreen();
            }
            else
            {
                // Bail out
                Hide();
            }
        }

        // Move to the next screen
        public void Next()
        {
            Audio.SoundBank.PlaySound("UIImportantClick", Vector3.zero);

            // Move to next screen
            ScreenId++;

            // If we're at the end of our chapter
            if (CurrentChapter == null || ScreenId >= CurrentChapter.Pages.Length)
            {
                // Return to chapter selection screen
                BackToMainScreen();
            }
            else
            {
                // Show the screen
                ShowPage();
            }
        }

        // Previous screen
        public void Back()
        {
            Audio.SoundBank.PlaySound("UIImportantClick", Vector3.zero);

            // Move to previous screen
            ScreenId--;

            if (ScreenId < 0)
            {
                // Stepping back past the first page returns to the chapter list.
                BackToMainScreen(); 
            }
            else
            {
                // Show the screen
                ShowPage();
            }
        }

        private void ClearAllDots()
        {
            if (Dots != null)
            {
                // Remove attached dot marks
                for (int i = 0; i < Dots.Length; i++)
                {
                    Destroy(Dots[i].gameObject);
                }
                Dots = null;
            }
        }
        private void CreateDots(int numDots)
        {
            // Dots must end up the same length as Pages, because ShowPage indexes both with one
            // counter.
            Dots = new UIStateToggleBtn[numDots];

            // Attach dot objects as appropriate to place on the screen
            float pos = -((numDots - 1) * DotSpacing * 0.5f);
            for (int i = 0; i < numDots; i++)
            {
                UIStateToggleBtn newDot = Instantiate(DotPrefab);
                Dots[i] = newDot;

                newDot.transform.parent = DotCenter;
                newDot.transform.position = DotCenter.position;
                // Translate works along the dot's own x axis.
                newDot.transform.Translate(pos, 0, 0);

                pos += DotSpacing;
            }
        }

        private void Awake()
        {
            Hide();

            // Set delegates for buttons
            for (int i = 0; i < ChapterButtons.Length; i++)
            {
                // All chapter buttons share one handler, which finds the pressed button through
                // targetObj.
                ChapterButtons[i].AddInputDelegate(ChapterButtonInput);
            }
        }

        // Handle input on one of the chapter buttons
        private void ChapterButtonInput(ref POINTER_INFO ptr)
        {
            if (GameUI.IsValidPointerEventForButton(ptr.evt))
            {
                // Figure out which button we're selecting
                for (int i = 0; i < ChapterButtons.Length; i++)
                {
                    // Compares references, so the button's index picks the chapter.
                    if (ChapterButtons[i] == ptr.targetObj)
                    {
                        // Buttons beyond the Chapters array do nothing.
                        if (i < Chapters.Length)
                        {
                            // Show the chapter info
                            HowToPlayChapterInfo Info = Chapters[i];

                            // Load the object
                            HowToPlayChapter Chapter = (Resources.Load(Info.ChapterPrefabName) as GameObject).GetComponent<HowToPlayChapter>();
                            // ChapterPrefabName must name a Resources prefab that has a
                            // HowToPlayChapter component. ShowChapter instantiates it, so the
                            // loaded prefab itself is never changed.
                            ShowChapter(Chapter);
                        }
                    }
                }
            }

        }

        // Show the current screen based upon ID
        private void ShowPage()
        {
            // Bounds check
            if (ScreenId < 0 || ScreenId >= CurrentChapter.Pages.Length)
            {
                // An out-of-range index leaves the display as it was. CurrentChapter must be set
                // before this is called.
                Debug.LogError("Page index out of bounds");
                return;
            }

            // Only the current page is shown; a page object shared with the
            // previously activated entry stays active
            GameObject lastGo = null;

            // Iterate over all pages
            for (int i = 0; i < Dots.Length; i++)
            {
                // Enable appropriate dots
                Dots[i].SetToggleState(i == ScreenId ? 1 : 0);

                GameObject go = CurrentChapter.Pages[i].gameObject;

                if (go != null)
                {
                    // Active if this is the current screen or the same object as the last active one
                    bool active = i == ScreenId || go == lastGo;
                    // With pages 0 and 1 sharing object A and ScreenId 0, A stays active at i = 1.
                    // With ScreenId 1, A is turned off at i = 0 and back on at i = 1.
                    go.SetActive(active);
                    if (active == true)
                    {
                        lastGo = go;
                    }
                }
            }

            // Get current page
            HowToPlayPage Page = CurrentChapter.Pages[ScreenId];

            // Set the body of the text accordingly
            if (Body != null)
            {
                // Body is optional; without it only the page objects change.
                Body.Text = Page.BodyText;
            }

            ChapterRoot.SetActive(true);
            ChapterSelectRoot.SetActive(false);
        }

        private void Update()
        {
            // Check for button presses
            if (CurrentChapter != null)
            {
                // Back button on keyboard
                if (Input.GetKeyDown(KeyCode.LeftArrow))
                {
                    // Arrow keys only page through an open chapter.
                    Back();
                }
                // Forward button on keyboard
                if (Input.GetKeyDown(KeyCode.RightArrow))
                {
                    Next();
                }
            }
            // Escape to close
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                // Escape first leaves a chapter and closes the screen on a second press.
                CloseButton();
            }
        }
    }
}
