/*
 * Shows up to four list entries in a fixed pool of buttons and raises events when an entry is
 * clicked or double-clicked. Awake builds the pool once. SetItems fills the first buttons from a
 * list of IListBoxItem values and hides the rest. The buttons' delegates call back into
 * UpdateSelectedIndex and DoubleClicked with the entry's index.
 */
using System.Collections.Generic;
using UnityEngine;

public class ListBox : MonoBehaviour
{
    public interface IListBoxItem
    {
        string Text { get; }
        string Progress { get; }
        string SpriteName { get; }
        string SpriteAnimPrefix { get; }
    }

    private const int ItemCount = 4;
    private const int ItemHeight = 20;

    public UILabel title;
    public Transform itemHolder;
    public GameObject buttonPrefab;

    /// <summary>
    /// The empty lambdas mean the events can be raised with no null check, even with no
    /// subscribers.
    /// </summary>
    public event System.Action<int> ItemDoubleClickedEvent = (int a) => { };
    public event System.Action<int> ItemSelectionChangedEvent = (int a) => { };

    public List<ListBoxButton> buttons = new List<ListBoxButton>();
    private int selectedIndex = -1;

    void Awake()
    {
        // instantiate buttons
        for (int i = 0; i < ItemCount; i++)
        {
            ListBoxButton button = buttonPrefab.Instantiate<ListBoxButton>(itemHolder, new Vector3());
            // Stacks the buttons 20 units apart, at local y positions 0, -20, -40 and -60.
            button.transform.localPosition = new Vector3(0, -ItemHeight * i);
            button.gameObject.SetActive(false);
            buttons.Add(button);
        }
    }

    public void Initialize(string titleText)
    {
        title.text = titleText;
    }

    public void SetItems(List<IListBoxItem> items)
    {
        for (int i = 0; i < buttons.Count; i++)
        {
            ListBoxButton button = buttons[i];
            // Entries past the fourth are never shown. With six items, entries 0 to 3 appear; with
            // two items, buttons 2 and 3 are hidden.
            bool hasItemToShow = items.Count > i;
            if (hasItemToShow)
            {
                IListBoxItem itemAtIndex = items[i];
                button.icon.spriteName = itemAtIndex.SpriteName;
                button.icon.MakePixelPerfect();
                button.label.text = itemAtIndex.Text;
                button.progressLabel.text = itemAtIndex.Progress;
                button.iconAnim.namePrefix = itemAtIndex.SpriteAnimPrefix;

                // The method names go in as strings with the index bound as the argument, so
                // renaming UpdateSelectedIndex or DoubleClicked means changing these strings too.
                button.button.SetClickDelegate("UpdateSelectedIndex", this, new object[] { i });
                button.button.SetDoubleClickDelegate("DoubleClicked", this, new object[] { i });
            }
            button.gameObject.SetActive(hasItemToShow);
        }
    }

    public int SelectedIndex
    {
        get { return selectedIndex; }
    }

    public void UpdateSelectedIndex(int index)
    {
        // Clicking the entry that is already selected raises the event again but does not redraw
        // the buttons.
        if (index == selectedIndex)
        {
            ItemSelectionChangedEvent(index);
            return;
        }

        selectedIndex = index;

        for (int i = 0; i < buttons.Count; i++)
        {
            ListBoxButton button = buttons[i];
            bool selected = (selectedIndex == i);

            button.bg.spriteName = selected ? "quest_selected" : "quest_unselected";
            button.iconAnim.enabled = selected;
        }

        ItemSelectionChangedEvent(index);
    }

    public void DoubleClicked(int index)
    {
        ItemDoubleClickedEvent(index);
    }
}
