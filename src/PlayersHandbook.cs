/*
 * Runs an in-game handbook panel whose chapters, sections and paragraphs are built at run time
 * from localization keys in the "Handbook" sheet. The panel has an index list of chapter buttons
 * (the nest) and a scrollable content view. On each enable, PopulatePHB builds the chapter objects
 * and labels, PopulateButtons makes one index button per chapter, and PositionPHB stacks the
 * labels. CheckIfContextFound then picks a starting chapter and section from the panel that was
 * open before. The navigation methods switch between the index and the content view, sharing
 * _currentIndex and two saved scroll values so each view returns to where it was left. Key and
 * stick input arrive through the input manager's listener callbacks while the panel is enabled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Implements the listener interfaces so JalririaInputManager can deliver key presses and axis
/// movement; registration lasts from OnEnable to OnDisable.
/// </summary>
public class PlayersHandbook : MonoBehaviour, IInputListener, IInputKeyListener, IMovementAxisListener, IFullInputListener
{
    /// <summary>
    /// Opening NGUI color tag; endColor is the matching close tag that ends the colored run.
    /// </summary>
    private const string green = "[30ffa1]";

    private const string endColor = "[-]";

    [SerializeField]
    private JalririaSimpleButton _indexButton;

    [SerializeField]
    private JalririaSimpleButton _closeButton;

    [SerializeField]
    private UILabel _closeLabel;

    [SerializeField]
    private UILabel _browseLabel;

    [SerializeField]
    private JalririaSimpleButton _nextButton;

    [SerializeField]
    private JalririaSimpleButton _previousButton;

    [SerializeField]
    private UISlider _slider;

    [SerializeField]
    private UIScrollView _scrollView;

    public UILabel title;

    public GameObject nest;

    public GameObject content;

    [SerializeField]
    private GameObject _chapterButtonPrefab;

    [SerializeField]
    private GameObject _titleTextPrefab;

    [SerializeField]
    private GameObject _contentTextPrefab;

    /// <summary>
    /// Index buttons in chapter order, so entry i opens _chapters[i]; UpdateButtonPosition and the
    /// section methods rely on both lists sharing indices.
    /// </summary>
    private List<GameObject> _chapterButtons;

    /// <summary>
    /// Localization sheet passed to every Language.Get lookup.
    /// </summary>
    private string _sheet = "Handbook";

    /// <summary>
    /// Rebuilt by PopulatePHB each time the panel is enabled.
    /// </summary>
    private List<PHBChapter> _chapters;

    /// <summary>
    /// Slider value of the content view, saved by BackToIndex and reused when GotoChapter is called
    /// with resetPos false.
    /// </summary>
    private float _chapterPosition;

    /// <summary>
    /// Slider value of the index list, saved when leaving the index and restored by BackToIndex.
    /// </summary>
    private float _indexPosition;

    /// <summary>
    /// -1 means no chapter is shown; otherwise the index into _chapters of the visible chapter.
    /// </summary>
    private int _currentIndex;

    /// <summary>
    /// Start context from SetContext, where -1 means none. OnDisable does not reset these two
    /// fields, so a context stays until it is overwritten.
    /// </summary>
    private int _chapterIndexSet = -1;

    private int _sectionIndexSet = -1;

    /// <summary>
    /// Set in Awake; if several instances awake, the last one wins.
    /// </summary>
    private static PlayersHandbook _instance;

    public static PlayersHandbook Instance
    {
        get
        {
            return PlayersHandbook._instance;
        }
    }

    private void Awake()
    {
        PlayersHandbook._instance = this;
        // Both arrows start disabled; NextPage and PreviousPage read these sprite names to decide
        // whether a move is allowed.
        this._previousButton.GetComponent<UISprite>().spriteName = "phb_arrow_left_disabled";
        this._nextButton.GetComponent<UISprite>().spriteName = "phb_arrow_right_disabled";
    }

    private void OnEnable()
    {
        // PopulatePHB must run first, because PopulateButtons and PositionPHB both walk the
        // _chapters list it builds.
        this.PopulatePHB();
        this.PopulateButtons();
        this.PositionPHB();
        this._currentIndex = -1;
        this._indexPosition = 0f;
        this._chapterPosition = 0f;
        this.title.text = Language.Get("Handbook_Title", this._sheet);
        // May overwrite the context; if no branch matches, the context from the last SetContext
        // call stays.
        this.CheckIfContextFound();
        if (this._chapterIndexSet >= 0)
        {
            this._currentIndex = this._chapterIndexSet;
            // A section of 0 opens the chapter at its top, so only later sections need the scroll
            // jump in GotoSection.
            if (this._sectionIndexSet > 0)
            {
                this.GotoSection(this._currentIndex, this._sectionIndexSet);
            }
            else
            {
                this.GotoChapter(this._currentIndex, true);
            }
        }
        else
        {
            // With no context the index stays visible, and the index button is dimmed to half
            // grey; GotoChapter and GotoSection restore full white.
            this._indexButton.GetComponent<UISprite>().color = new Color(0.5f, 0.5f, 0.5f, 1f);
        }
        // Sets the labels for the current input mode after the navigation above may have changed
        // which view is shown.
        this.OnControllerChange();
        // Lays out the index rows without the deferred scroll check.
        this.UpdateButtonPosition(false);
        StatsCenter.OpenedPlayersHandbook();
        // Paired with UnregisterListener in OnDisable.
        JalririaInputManager.RegisterListener(this);
    }

    /// <summary>
    /// Chapter and section are zero-based indices into _chapters and its sections; they take effect
    /// on the next OnEnable.
    /// </summary>
    public void SetContext(int chapter, int section)
    {
        this._chapterIndexSet = chapter;
        this._sectionIndexSet = section;
    }

    /// <summary>
    /// Maps the previous panel to a handbook location. The branches are tested in order, so
    /// Magazine and GoodieShop win even outside a campaign. With no campaign loaded, or during the
    /// start cut scene, every later panel falls back to chapter 0. For example, coming from
    /// Inventory inside a campaign gives chapter 2, section 5, which OnEnable opens with
    /// GotoSection.
    /// </summary>
    private void CheckIfContextFound()
    {
        if (ScreenHelper.Instance.RealPreviousPanelState == PanelStates.Magazine)
        {
            this.SetContext(7, 0);
        }
        else if (ScreenHelper.Instance.RealPreviousPanelState == PanelStates.GoodieShop)
        {
            this.SetContext(8, 0);
        }
        else if (!GameManager.Instance.IsCampaignLoaded || GameManager.Instance.IsInStartCutScene)
        {
            this.SetContext(0, 0);
        }
        else if (ScreenHelper.Instance.RealPreviousPanelState == PanelStates.CreateCharacter)
        {
            this.SetContext(1, 0);
        }
        else if (ScreenHelper.Instance.RealPreviousPanelState == PanelStates.CharacterSheet || ScreenHelper.Instance.RealPreviousPanelState == PanelStates.PlayerSheetWide)
        {
            this.SetContext(2, 0);
        }
        else if (ScreenHelper.Instance.RealPreviousPanelState == PanelStates.Inventory)
        {
            this.SetContext(2, 5);
        }
        else if (ScreenHelper.Instance.RealPreviousPanelState == PanelStates.CreateBattleMenu)
        {
            this.SetContext(3, 0);
        }
        else if (ScreenHelper.Instance.RealPreviousPanelState == PanelStates.Bestiary)
        {
            this.SetContext(3, 2);
        }
        else if (ScreenHelper.Instance.RealPreviousPanelState == PanelStates.BattleMode)
        {
            if (BattleManager.Instance.IsTerrainEffectInUse)
            {
                this.SetContext(4, 7);
            }
            else
            {
                this.SetContext(4, 0);
            }
        }
        else if (ScreenHelper.Instance.RealPreviousPanelState == PanelStates.Map)
        {
            this.SetContext(5, 3);
        }
        else if (ScreenHelper.Instance.RealPreviousPanelState == PanelStates.Tavern || ScreenHelper.Instance.RealPreviousPanelState == PanelStates.ResetPlayer)
        {
            this.SetContext(5, 4);
        }
        else if (ScreenHelper.Instance.RealPreviousPanelState == PanelStates.Crafting || ScreenHelper.Instance.RealPreviousPanelState == PanelStates.CraftingWide)
        {
            this.SetContext(5, 5);
        }
        else if (ScreenHelper.Instance.RealPreviousPanelState == PanelStates.Shop || ScreenHelper.Instance.RealPreviousPanelState == PanelStates.ShopWide)
        {
            this.SetContext(5, 6);
        }
        else if (ScreenHelper.Instance.RealPreviousPanelState == PanelStates.Stash || ScreenHelper.Instance.RealPreviousPanelState == PanelStates.StashWide)
        {
            this.SetContext(5, 7);
        }
        else if (ScreenHelper.Instance.RealPreviousPanelState == PanelStates.Search)
        {
            this.SetContext(5, 8);
        }
        else if (ScreenHelper.Instance.RealPreviousPanelState == PanelStates.Rest)
        {
            this.SetContext(5, 9);
        }
        else if (ScreenHelper.Instance.RealPreviousPanelState == PanelStates.Dungeon || GameManager.Instance.placeGO.GetComponent<Dungeon>() != null)
        {
            this.SetContext(5, 11);
        }
        else if (ScreenHelper.Instance.RealPreviousPanelState == PanelStates.QuestMenu)
        {
            // Section 2 when the quest screen is still active, otherwise the chapter start.
            if (ScreenHelper.Instance.GetScreen("Panel-Quest").activeSelf)
            {
                this.SetContext(6, 2);
            }
            else
            {
                this.SetContext(6, 0);
            }
        }
        else if (ScreenHelper.Instance.RealPreviousPanelState == PanelStates.DungeonMasterMenu || ScreenHelper.Instance.RealPreviousPanelState == PanelStates.Background)
        {
            this.SetContext(5, 0);
        }
        else if (ScreenHelper.Instance.RealPreviousPanelState == PanelStates.UseItem)
        {
            // Item use maps to chapter 4 in battle mode and otherwise to chapter 2, the same place
            // as the character sheet.
            if (MasterManager.Instance.IsInBattleMode)
            {
                this.SetContext(4, 3);
            }
            else
            {
                this.SetContext(2, 0);
            }
        }
    }

    /// <summary>
    /// Returns the panel to its index view so the next enable starts from a known state; the start
    /// context fields are left as they are.
    /// </summary>
    private void OnDisable()
    {
        this._currentIndex = -1;
        this._indexPosition = 0f;
        this._chapterPosition = 0f;
        this._previousButton.GetComponent<UISprite>().spriteName = "phb_arrow_left_disabled";
        this._nextButton.GetComponent<UISprite>().spriteName = "phb_arrow_right_disabled";
        // Collapses the section buttons of every chapter.
        for (int i = 0; i < this._chapters.Count; i++)
        {
            this.ResetSelectionButtons(i);
        }
        this.nest.SetActive(true);
        this.content.gameObject.SetActive(false);
        JalririaInputManager.UnregisterListener(this);
    }

    /// <summary>
    /// Only chapters with section buttons are touched. Child 1 of the chapter button is shown,
    /// child 2 is hidden, and every section button is hidden; OpenSections applies the reverse.
    /// </summary>
    private void ResetSelectionButtons(int index)
    {
        if (this._chapters[index].sectionButtons != null && this._chapters[index].sectionButtons.Count > 0)
        {
            this._chapterButtons[index].transform.GetChild(1).gameObject.SetActive(true);
            this._chapterButtons[index].transform.GetChild(2).gameObject.SetActive(false);
            this._chapters[index].sectionButtons.ForEach(delegate(GameObject X)
            {
                X.SetActive(false);
            });
        }
    }

    /// <summary>
    /// The relayout shifts the rows below down to make room for the section buttons that are now
    /// active.
    /// </summary>
    public void OpenSections(int index)
    {
        if (this._chapters[index].sectionButtons != null && this._chapters[index].sectionButtons.Count > 0)
        {
            this._chapterButtons[index].transform.GetChild(1).gameObject.SetActive(false);
            this._chapterButtons[index].transform.GetChild(2).gameObject.SetActive(true);
            this._chapters[index].sectionButtons.ForEach(delegate(GameObject X)
            {
                X.SetActive(true);
            });
            this.UpdateButtonPosition(true);
        }
    }

    /// <summary>
    /// Collapses first, then relays out with the deferred scroll check.
    /// </summary>
    public void CloseSections(int index)
    {
        this.ResetSelectionButtons(index);
        this.UpdateButtonPosition(true);
    }

    /// <summary>
    /// Click target of the index buttons, bound by name through SetClickDelegate in
    /// PopulateButtons.
    /// </summary>
    public void GotoChapter_Button(int index)
    {
        this.GotoChapter(index, true);
    }

    /// <summary>
    /// Shows a chapter in the content view. With resetPos true it starts at the top; with false it
    /// reuses _chapterPosition. An out-of-range index changes nothing except that reset of
    /// _chapterPosition.
    /// </summary>
    public void GotoChapter(int index, bool resetPos = true)
    {
        if (resetPos)
        {
            this._chapterPosition = 0f;
        }
        if (index < this._chapters.Count && index > -1)
        {
            // When leaving the index, its scroll value is kept so BackToIndex can restore it, and
            // the grey tint from OnEnable is undone.
            if (this.nest.activeSelf)
            {
                this._indexButton.transform.GetChild(0).GetComponent<UILabel>().text = ((!MasterManager.Instance.controllerPanels) ? Language.Get("Handbook_IndexButton", this._sheet) : ("[icon_gamepad_x]" + Language.Get("Handbook_IndexButton", this._sheet)));
                this._indexButton.GetComponent<UISprite>().color = new Color(1f, 1f, 1f, 1f);
                this._indexPosition = this._slider.value;
            }
            // Hides the previously shown chapter, if any, since all chapter objects share the
            // content parent.
            this.DisableLastChapter(this._currentIndex);
            this._currentIndex = index;
            // Arrow sprites mark the ends: with 9 chapters, index 0 disables the left arrow and
            // index 8 disables the right one.
            if (index == 0)
            {
                this._previousButton.GetComponent<UISprite>().spriteName = "phb_arrow_left_disabled";
            }
            else
            {
                this._previousButton.GetComponent<UISprite>().spriteName = "phb_arrow_left";
            }
            if (index == this._chapters.Count - 1)
            {
                this._nextButton.GetComponent<UISprite>().spriteName = "phb_arrow_right_disabled";
            }
            else
            {
                this._nextButton.GetComponent<UISprite>().spriteName = "phb_arrow_right";
            }
            this.nest.SetActive(false);
            this.content.gameObject.SetActive(true);
            this.title.text = this._chapters[index].name;
            this._chapters[index].chapterGameObject.SetActive(true);
            // Deferred to the end of the frame so the newly active chapter is laid out before the
            // slider value is applied.
            base.StartCoroutine(this.SetSliderValue(this._chapterPosition));
        }
    }

    /// <summary>
    /// Works like GotoChapter with a reset position, but instead of restoring a slider value it
    /// scrolls to the chosen section's title.
    /// </summary>
    public void GotoSection(int chapterIndex, int sectionIndex)
    {
        if (chapterIndex < this._chapters.Count && chapterIndex > -1)
        {
            if (this.nest.activeSelf)
            {
                this._indexButton.transform.GetChild(0).GetComponent<UILabel>().text = ((!MasterManager.Instance.controllerPanels) ? Language.Get("Handbook_IndexButton", this._sheet) : ("[icon_gamepad_x]" + Language.Get("Handbook_IndexButton", this._sheet)));
                this._indexButton.GetComponent<UISprite>().color = new Color(1f, 1f, 1f, 1f);
                this._indexPosition = this._slider.value;
            }
            this.DisableLastChapter(this._currentIndex);
            this._currentIndex = chapterIndex;
            if (chapterIndex == 0)
            {
                this._previousButton.GetComponent<UISprite>().spriteName = "phb_arrow_left_disabled";
            }
            else
            {
                this._previousButton.GetComponent<UISprite>().spriteName = "phb_arrow_left";
            }
            if (chapterIndex == this._chapters.Count - 1)
            {
                this._nextButton.GetComponent<UISprite>().spriteName = "phb_arrow_right_disabled";
            }
            else
            {
                this._nextButton.GetComponent<UISprite>().spriteName = "phb_arrow_right";
            }
            this.nest.SetActive(false);
            this.content.gameObject.SetActive(true);
            this.title.text = this._chapters[chapterIndex].name;
            this._chapters[chapterIndex].chapterGameObject.SetActive(true);
            // Resets first so the relative move starts from the top. The title's local position is
            // negated and 40 is added to y, so a title at y -300 moves the view by (0, 340, 0).
            // RestrictWithinBounds then keeps the view inside the content.
            this._scrollView.ResetPosition();
            this._scrollView.MoveRelative(-this._chapters[chapterIndex].sections[sectionIndex].titleLabel.transform.localPosition + new Vector3(0f, 40f, 0f));
            this._scrollView.RestrictWithinBounds(true);
        }
    }

    /// <summary>
    /// Resets the scroll before hiding so the next opening is not left mid-scroll. Deactivating
    /// runs OnDisable, and then the screen helper goes back to the previous panel.
    /// </summary>
    public void Close()
    {
        this._slider.value = 0f;
        this._scrollView.ResetPosition();
        base.gameObject.SetActive(false);
        ScreenHelper.Instance.Trigger(PanelStates.Back);
    }

    /// <summary>
    /// Does nothing for -1 or out-of-range indices, which lets callers pass _currentIndex before
    /// any chapter has been shown.
    /// </summary>
    public void DisableLastChapter(int index)
    {
        if (index > -1 && index < this._chapters.Count)
        {
            this._chapters[index].chapterGameObject.SetActive(false);
        }
    }

    public void NextPage()
    {
        // The right arrow's sprite doubles as state. It reads phb_arrow_right only when a next
        // chapter exists and the content view is shown, because the index view and OnDisable set
        // the disabled sprite.
        if (this._nextButton.GetComponent<UISprite>().spriteName == "phb_arrow_right")
        {
            this._chapterPosition = 0f;
            this.GotoChapter(this._currentIndex + 1, true);
        }
    }

    public void PreviousPage()
    {
        if (this._previousButton.GetComponent<UISprite>().spriteName == "phb_arrow_left")
        {
            this._chapterPosition = 0f;
            this.GotoChapter(this._currentIndex - 1, true);
        }
    }

    /// <summary>
    /// Toggles between the views. From a chapter, it saves the chapter's scroll, shows the index
    /// and restores the index scroll. From the index, it reopens _currentIndex with resetPos false,
    /// so the chapter returns at its saved position; with no chapter yet (-1) nothing opens.
    /// </summary>
    public void BackToIndex()
    {
        if (!this.nest.activeSelf)
        {
            this._chapterPosition = this._slider.value;
            this.title.text = Language.Get("Handbook_Title", this._sheet);
            this._indexButton.transform.GetChild(0).GetComponent<UILabel>().text = ((!MasterManager.Instance.controllerPanels) ? Language.Get("Handbook_BackButton", this._sheet) : ("[icon_gamepad_x]" + Language.Get("Handbook_BackButton", this._sheet)));
            this._previousButton.GetComponent<UISprite>().spriteName = "phb_arrow_left_disabled";
            this._nextButton.GetComponent<UISprite>().spriteName = "phb_arrow_right_disabled";
            this.nest.SetActive(true);
            this.content.gameObject.SetActive(false);
            base.StartCoroutine(this.SetSliderValue(this._indexPosition));
        }
        else
        {
            this.GotoChapter(this._currentIndex, false);
        }
    }

    /// <summary>
    /// Stacks the index rows 22 units apart, counting one row per chapter button and one per active
    /// section button. For example, if chapter 0 has two open section buttons, they sit 22 and 44
    /// below it, and chapter 1 sits 66 below it.
    /// </summary>
    private void UpdateButtonPosition(bool checkIfAtStart = true)
    {
        int num = 0;
        for (int i = 0; i < this._chapterButtons.Count; i++)
        {
            // The nest's world y is used as the base for a local position.
            this._chapterButtons[i].transform.localPosition = new Vector3(0f, this.nest.transform.position.y - (float)num * 22f, 0f);
            num++;
            if (this._chapters[i].sectionButtons != null && this._chapters[i].sectionButtons.Count > 0)
            {
                for (int j = 0; j < this._chapters[i].sectionButtons.Count; j++)
                {
                    if (this._chapters[i].sectionButtons[j].activeSelf)
                    {
                        this._chapters[i].sectionButtons[j].transform.localPosition = new Vector3(0f, this.nest.transform.position.y - (float)num * 22f, 0f);
                        num++;
                    }
                }
            }
        }
        // Deferred so the check runs after the new layout takes effect.
        if (checkIfAtStart)
        {
            base.StartCoroutine(this.CheckIfValueZero());
        }
    }

    /// <summary>
    /// Waits for the end of the frame, then resets the scroll, sets the slider, forces its update
    /// and syncs the scroll view to it, so the stored slider value drives the view's position.
    /// </summary>
    private IEnumerator SetSliderValue(float value)
    {
        yield return new WaitForEndOfFrame();
        this._scrollView.ResetPosition();
        this._slider.value = value;
        this._slider.ForceUpdate();
        this._scrollView.UpdatePosition();
        yield break;
    }

    /// <summary>
    /// Resets the scroll view only when the slider is exactly 0 after this frame, so a list changed
    /// while at the top is realigned without moving a user who has scrolled.
    /// </summary>
    private IEnumerator CheckIfValueZero()
    {
        yield return new WaitForEndOfFrame();
        if (this._slider.value == 0f)
        {
            this._scrollView.ResetPosition();
        }
        yield break;
    }

    /// <summary>
    /// Rebuilds the index buttons from _chapters and must follow PopulatePHB. Every button starts
    /// at the same spot, one row below the nest's y, and UpdateButtonPosition spreads them out
    /// later.
    /// </summary>
    private void PopulateButtons()
    {
        this.nest.transform.DestroyAllChildren();
        this._chapterButtons = new List<GameObject>();
        int num = 0;
        using (List<PHBChapter>.Enumerator enumerator = this._chapters.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                PHBChapter chapter = enumerator.Current;
                GameObject gameObject = UnityEngine.Object.Instantiate(this._chapterButtonPrefab) as GameObject;
                gameObject.transform.parent = this.nest.transform;
                gameObject.transform.localScale = Vector3.one;
                gameObject.transform.localPosition = new Vector3(0f, this.nest.transform.position.y - 22f, 0f);
                gameObject.transform.GetChild(0).GetComponent<UILabel>().text = chapter.name;
                // Shifts the label 20 units left.
                gameObject.transform.GetChild(0).localPosition -= new Vector3(20f, 0f, 0f);
                // Children 1 and 2 start hidden; ResetSelectionButtons and OpenSections toggle
                // them for chapters that have section buttons.
                gameObject.transform.GetChild(1).gameObject.SetActive(false);
                gameObject.transform.GetChild(2).gameObject.SetActive(false);
                // The index is boxed into the argument array here, so each button opens its own
                // chapter.
                int copy_Index = num;
                gameObject.GetComponent<JalririaSimpleButton>().SetClickDelegate("GotoChapter_Button", this, new object[]
                {
                    copy_Index
                });
                this._chapterButtons.Add(gameObject);
                num++;
            }
        }
    }

    /// <summary>
    /// Builds the chapters by probing localization keys in order until a lookup contains "#!#",
    /// which the loops treat as a missing key. Keys nest as Handbook_Chapter_N, then _Section_M,
    /// then _Content_K, each counted from 1, so a gap ends that level. With Chapter_1 to 3 present
    /// and 4 missing, three chapters are built. Each section gets a title label and a content label
    /// under its chapter object, and each chapter gets a drag area spanning its text.
    /// </summary>
    public void PopulatePHB()
    {
        this.content.transform.DestroyAllChildren();
        this.title.text = Language.Get("Handbook_Title", this._sheet);
        this._chapters = new List<PHBChapter>();
        // If even the first chapter is missing, _chapters stays empty and the index gets no
        // buttons.
        if (!Language.Get("Handbook_Chapter_1", this._sheet).Contains("#!#"))
        {
            int num = 1;
            for (;;)
            {
                string key = "Handbook_Chapter_" + num.ToString();
                if (Language.Get(key, this._sheet).Contains("#!#"))
                {
                    break;
                }
                PHBChapter phbchapter = new PHBChapter();
                // Chapter names carry their 1-based number, such as "3. " followed by the title.
                phbchapter.name = num.ToString() + ". " + Language.Get(key, this._sheet);
                phbchapter.chapterGameObject = new GameObject(phbchapter.name);
                phbchapter.chapterGameObject.transform.parent = this.content.transform;
                phbchapter.chapterGameObject.transform.localScale = Vector3.one;
                phbchapter.chapterGameObject.transform.localPosition = Vector3.zero;
                // Optional panel text, left empty when the key is missing.
                if (!Language.Get(key + "_Panel", this._sheet).Contains("#!#"))
                {
                    phbchapter.panel = Language.Get(key + "_Panel", this._sheet);
                }
                else
                {
                    phbchapter.panel = string.Empty;
                }
                int num2 = 1;
                phbchapter.sections = new List<PHBSection>();
                for (;;)
                {
                    string key2 = key + "_Section_" + num2.ToString();
                    if (Language.Get(key2, this._sheet).Contains("#!#"))
                    {
                        break;
                    }
                    PHBSection phbsection = new PHBSection();
                    phbsection.name = string.Empty;
                    // Only the first section's title gets a leading line break.
                    if (num2 == 1)
                    {
                        phbsection.name = "\n";
                    }
                    phbsection.name += Language.Get(key2, this._sheet);
                    phbsection.name += "\n";
                    int num3 = 1;
                    for (;;)
                    {
                        if (Language.Get(key2 + "_Content_" + num3.ToString(), this._sheet).Contains("#!#"))
                        {
                            break;
                        }
                        // Paragraphs are joined with a blank line, and [newline] markers become
                        // real line breaks. Content starts null, and appending to null yields just
                        // the appended text, so a section with no paragraphs keeps null content.
                        phbsection.content += Language.Get(key2 + "_Content_" + num3.ToString(), this._sheet).Replace("[newline]", "\n");
                        phbsection.content += "\n\n";
                        num3++;
                    }
                    // Labels are created at zero; PositionPHB stacks them later.
                    GameObject gameObject = UnityEngine.Object.Instantiate(this._titleTextPrefab) as GameObject;
                    gameObject.transform.parent = phbchapter.chapterGameObject.transform;
                    gameObject.transform.localScale = Vector3.one;
                    gameObject.transform.localPosition = Vector3.zero;
                    GameObject gameObject2 = UnityEngine.Object.Instantiate(this._contentTextPrefab) as GameObject;
                    gameObject2.transform.parent = phbchapter.chapterGameObject.transform;
                    gameObject2.transform.localScale = Vector3.one;
                    gameObject2.transform.localPosition = Vector3.zero;
                    phbsection.titleLabel = gameObject.GetComponent<UILabel>();
                    phbsection.contentLabel = gameObject2.GetComponent<UILabel>();
                    phbsection.titleLabel.text = phbsection.name;
                    phbsection.contentLabel.text = phbsection.content;
                    phbchapter.sections.Add(phbsection);
                    num2++;
                }
                // Adds an invisible widget with a collider and UIDragScrollView, so dragging over
                // the chapter's text scrolls _scrollView. Its top is anchored to the first
                // section's title and its bottom to the last section's content, and its width
                // matches the scroll panel.
                UIWidget uiwidget = NGUITools.AddChild<UIWidget>(phbchapter.chapterGameObject);
                uiwidget.gameObject.name = "DragObject";
                uiwidget.pivot = UIWidget.Pivot.Top;
                uiwidget.autoResizeBoxCollider = true;
                uiwidget.gameObject.AddComponent<UIDragScrollView>().scrollView = this._scrollView;
                uiwidget.gameObject.AddComponent<BoxCollider>();
                UIWidget titleLabel = phbchapter.sections[0].titleLabel;
                UIWidget contentLabel = phbchapter.sections[phbchapter.sections.Count - 1].contentLabel;
                uiwidget.width = (int)this._scrollView.gameObject.GetComponent<UIPanel>().width;
                uiwidget.topAnchor.target = titleLabel.transform;
                uiwidget.bottomAnchor.target = contentLabel.transform;
                // Stays hidden until GotoChapter or GotoSection shows it.
                phbchapter.chapterGameObject.SetActive(false);
                this._chapters.Add(phbchapter);
                num++;
            }
        }
    }

    /// <summary>
    /// Places each section's title and content one under the other inside its chapter. A chapter is
    /// activated while its labels are measured and deactivated again afterwards. A y cursor moves
    /// to the bottom of each content label, and its final value is stored as the chapter's size.
    /// </summary>
    private void PositionPHB()
    {
        using (List<PHBChapter>.Enumerator enumerator = this._chapters.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                PHBChapter current = enumerator.Current;
                Vector3 vector = Vector3.zero;
                current.chapterGameObject.SetActive(true);
                using (List<PHBSection>.Enumerator enumerator2 = current.sections.GetEnumerator())
                {
                    while (enumerator2.MoveNext())
                    {
                        PHBSection current2 = enumerator2.Current;
                        current2.titleLabel.transform.localPosition = vector;
                        // The content starts at the title's lowest y, and the next section starts
                        // at the content's lowest y.
                        current2.contentLabel.transform.localPosition = new Vector3(0f, current2.titleLabel.CalculateBounds(current2.titleLabel.transform.parent).min.y, 0f);
                        vector = new Vector3(0f, current2.contentLabel.CalculateBounds(current2.contentLabel.transform.parent).min.y, 0f);
                    }
                }
                current.size = vector;
                current.chapterGameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// With controller panels on, the index button label gets a gamepad icon prefix, the close and
    /// browse hint labels show and the close button hides; otherwise the reverse applies.
    /// </summary>
    public void OnControllerChange()
    {
        if (this.nest.activeSelf)
        {
            this._indexButton.transform.GetChild(0).GetComponent<UILabel>().text = ((!MasterManager.Instance.controllerPanels) ? Language.Get("Handbook_IndexButton", this._sheet) : ("[icon_gamepad_x]" + Language.Get("Handbook_IndexButton", this._sheet)));
        }
        else
        {
            this._indexButton.transform.GetChild(0).GetComponent<UILabel>().text = ((!MasterManager.Instance.controllerPanels) ? Language.Get("Handbook_BackButton", this._sheet) : ("[icon_gamepad_x]" + Language.Get("Handbook_BackButton", this._sheet)));
        }
        this._closeLabel.gameObject.SetActive(MasterManager.Instance.controllerPanels);
        this._browseLabel.gameObject.SetActive(MasterManager.Instance.controllerPanels);
        this._closeButton.gameObject.SetActive(!MasterManager.Instance.controllerPanels);
    }

    /// <summary>
    /// Handles named input events according to the view shown. Every handled event plays the tap
    /// sound at the end, while unlisted events return early without sound. In the index, Accept
    /// selects through ControllerSelector; in a chapter, Previous and Next move between chapters.
    /// Action2 and Cancel behave the same in both views.
    /// </summary>
    public void OnKeyPress(string evt, bool isPressed)
    {
        if (this.nest.activeSelf)
        {
            switch (evt)
            {
            case "Accept / Confirm":
                ControllerSelector.Instance.Select(false);
                ControllerSelector.Instance.Close(false);
                break;
            case "Action2":
                ControllerSelector.Instance.Close(false);
                this.BackToIndex();
                break;
            case "Cancel / Close":
                this.Close();
                break;
            default:
                return;
            }
        }
        else
        {
            switch (evt)
            {
            case "Previous":
                this.PreviousPage();
                break;
            case "Next":
                this.NextPage();
                break;
            case "Action2":
                ControllerSelector.Instance.Close(false);
                this.BackToIndex();
                break;
            case "Cancel / Close":
                this.Close();
                break;
            default:
                return;
            }
        }
        MediaLibrary.Instance.PlayTapSound();
    }

    /// <summary>
    /// Collects the JalririaSimpleButton component of each index button, in order.
    /// </summary>
    private List<JalririaSimpleButton> GetChapterButtons()
    {
        List<JalririaSimpleButton> newList = new List<JalririaSimpleButton>();
        this._chapterButtons.ForEach(delegate(GameObject X)
        {
            newList.Add(X.GetComponent<JalririaSimpleButton>());
        });
        return newList;
    }

    /// <summary>
    /// In a chapter, either stick scrolls the text vertically. In the index, the left stick moves
    /// the controller selection. The selector is initialized on first use with every button under
    /// the panel except those named Close button, Button-Accept or Closer.
    /// </summary>
    public void OnAxisMovement(string evt, Vector2 movement)
    {
        if (!this.nest.activeSelf)
        {
            if (evt == "rightstick" || evt == "leftstick")
            {
                Helper.ControllerScroll(this._scrollView, 0f, movement.y);
            }
        }
        else if (evt == "leftstick")
        {
            if (!ControllerSelector.Instance.Initialized)
            {
                List<JalririaSimpleButton> list = new List<JalririaSimpleButton>(base.GetComponentsInChildren<JalririaSimpleButton>());
                list.RemoveAll((JalririaSimpleButton x) => x.name == "Close button" || x.name == "Button-Accept" || x.name == "Closer");
                ControllerSelector.Instance.Init(false, true, 0, list.ToArray());
            }
            ControllerSelector.Instance.Move(movement);
        }
    }

    /// <summary>
    /// Formats the start context, for example "2-5" after opening from Inventory, or "-1--1" if no
    /// context has ever been set.
    /// </summary>
    public string CurrentPage()
    {
        return string.Format("{0}-{1}", this._chapterIndexSet, this._sectionIndexSet);
    }
}
