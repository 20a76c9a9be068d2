/*
 * Fills one save-slot row from a campaign save. An empty slot shows a new-game sprite and only its
 * load button. A used slot adds the place, a day count, a delete button with a tooltip, a
 * last-played marker and a head icon for each table character. Clicks are routed by method name to
 * a callback target, along with the slot index.
 */
using UnityEngine;
using SaveData;

public class LoadGameButton : MonoBehaviour
{
    [SerializeField]
    private JalririaSimpleButton _loadButton = null;
    [SerializeField]
    private JalririaSimpleButton _deleteButton = null;
    [SerializeField]
    private UILabel _placeLabel = null;
    [SerializeField]
    private UILabel _daysLabel = null;
    [SerializeField]
    private GameObject _lastPlayedSprite = null;
    [SerializeField]
    private HeadIcon _characterHeadIcon = null;
    [SerializeField]
    private string _loadButtonSprite = "gameselectbutton";
    [SerializeField]
    private string _newGameButtonSprite = "newgamebutton";

    public float ButtonHeight
    {
        get { return _loadButton.ButtonSprite.height; }
    }

    public void Setup(SaveData.Campaign save, int slotIndex, System.Action<int> loadSaveCallback, System.Action<int> deleteSaveCallback, MonoBehaviour callbackTarget)
    {
        // A null save, or one with no place, counts as an empty slot; every later branch keys off
        // this flag.
        bool isNewSave = save == null || save.Place == null;

        // Set text and icons
        string place = isNewSave ? "LoadGame_Empty" : save.Place;
        // Selects the text table: the placeholder key is under Interface, while real place names
        // are under Places.
        string poi = isNewSave ? "Interface" : "Places";
        _placeLabel.text = Language.Get(place, poi);
        _loadButton.ButtonSprite.spriteName = isNewSave ? _newGameButtonSprite : _loadButtonSprite;
        // The sprite is sized to its new image before the collider is fitted to it, so the
        // clickable area matches.
        _loadButton.ButtonSprite.MakePixelPerfect();
        _loadButton.ButtonSprite.ResizeCollider();
        // Only the callback's method name is passed on, to be invoked on callbackTarget with the
        // slot index; the delegate object itself is not passed.
        _loadButton.SetClickDelegate(loadSaveCallback.Method.Name, callbackTarget, slotIndex);
        _daysLabel.gameObject.SetActive(!isNewSave);
        _deleteButton.gameObject.SetActive(!isNewSave);
        _lastPlayedSprite.SetActive(!isNewSave);
        _characterHeadIcon.gameObject.SetActive(!isNewSave);

        if (!isNewSave)
        {
            _daysLabel.text = string.Format("{0} {1}", save.CampaingDuration.ToString(), Language.Get("CampaignComplete_Days"));
            _deleteButton.SetClickDelegate(deleteSaveCallback.Method.Name, callbackTarget, slotIndex);
            _deleteButton.SetMouseOverEnterDelegate("ShowToolTip", callbackTarget);
            _deleteButton.SetMouseOverLeftDelegate("RemoveToolTip", callbackTarget);
            _deleteButton.hoverAsToolTip = true;
            _lastPlayedSprite.SetActive(slotIndex == SaveManager.Instance.SharedSave.LastPlayedSaveGameIndex);

            // With no characters, the icon stays hidden and the method ends.
            if (save.TableCharacters.Count == 0)
            {
                _characterHeadIcon.gameObject.SetActive(false);
                _characterHeadIcon.gameObject.SetActive(false);
                return;
            }

            for (int i = 0; i < save.TableCharacters.Count; i++)
            {
                // The first character reuses the existing icon; each later one gets a clone under
                // the same parent with unit scale.
                bool instantiateNew = i > 0;
                GameObject iconObject = instantiateNew ? GameObject.Instantiate(_characterHeadIcon.gameObject) as GameObject : _characterHeadIcon.gameObject;
                HeadIcon headIcon = instantiateNew ? iconObject.GetComponent<HeadIcon>() : _characterHeadIcon;
                if (instantiateNew)
                {
                    iconObject.transform.parent = _characterHeadIcon.transform.parent;
                    iconObject.transform.localScale = Vector3.one;
                }
                // Each icon sits 20 units further left than the previous one, so the third
                // character (i = 2) is 40 units left of the original.
                iconObject.transform.localPosition = _characterHeadIcon.transform.localPosition - i * Vector3.right * 20f;
                headIcon.Setup(save.TableCharacters[i]);
            }
        }
    }

}
