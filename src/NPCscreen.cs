/*
 * Shows character portraits on a UI panel and works out a world-space anchor point at the visible
 * top of each portrait. Awake publishes the single instance, and OnEnable picks a panel depth for
 * the current game state. ShowNpc and ActivateNPC share the same choice of slot. Outside the
 * credits, dragons and tarrasques go in the large center slot during a quest; everything else goes
 * in the left or right slot, with a placeholder when the atlas lacks the sprite. ShowNpc and
 * GetNpcOffset return the anchor through the helper transform. Close hides every slot and restores
 * the place background unless a dragon is still part of the fight.
 */
using UnityEngine;

public class NPCscreen : MonoBehaviour {
	public UIAtlas monsterAtlas;
	public UISprite left;
	public UISprite right;
    public UISprite center;
	public Transform helper;

	private static NPCscreen instance;
	public static NPCscreen Instance {
		get { return instance; }
	}

	// Use this for initialization
	void Awake () {
		instance = this;
	}
	
	void OnEnable(){
        UpdateDepth();
	}

    /// <summary>
    /// Picks the panel depth from the game state, checked in this order: battle 55, any monsters
    /// present 64, credits with chat still running two above the credits panel (so the portraits
    /// sit over it), otherwise 10.
    /// </summary>
    public void UpdateDepth() {
        if (MasterManager.Instance.IsInBattleMode) {
            GetComponent<UIPanel>().depth = 55;
        } else if (GameManager.Instance.monsterManager.GetAllMonsters().Count > 0) {
            GetComponent<UIPanel>().depth = 64;
        } else if (ScreenHelper.Instance.CurrentPanelState == PanelStates.Credits &&
            !ScreenHelper.Instance.GetScreen<EndingScreen>("Panel-Credits").skipChat) {

            GetComponent<UIPanel>().depth = ScreenHelper.Instance.GetScreen("Panel-Credits").GetComponent<UIPanel>().depth + 2;
        } else {
            GetComponent<UIPanel>().depth = 10;
        }
    }

    /// <summary>
    /// Measures the anchor without showing anything. It loads the sprite into the left slot, sizes
    /// it, and reads its top centre, so the left slot keeps the new sprite afterwards.
    /// </summary>
    public Vector3 GetNpcOffset(string spritename, bool isEnemy = false) {
        if (isEnemy) {
            left.atlas = monsterAtlas;
            left.spriteName = spritename.ToLower() + "-idle-1";
        } else {
            left.atlas = monsterAtlas;
            left.spriteName = spritename.ToLower();
        }

        left.MakePixelPerfect();
        // worldCorners[1] is the top-left corner, so the helper starts at the sprite's horizontal
        // centre on its top edge.
        helper.position = new Vector3(left.worldCenter.x, left.worldCorners[1].y, 0);
        // Atlas sprites can carry transparent padding above the art. Subtracting paddingTop moves
        // the anchor down to the visible top. The empty sprite, plain or idle, gets no correction.
        if(left.spriteName != Helper.EmptySprite && left.spriteName != Helper.EmptySprite+"-idle-1") {
			 helper.localPosition -= new Vector3(0,left.GetAtlasSprite().paddingTop,0);
		}

        return helper.position;
    }

    public Vector3 ShowNpc(bool isLeft, string spritename, bool isEnemy = false) {
        gameObject.SetActive(true);

        // Large monsters take the center slot only inside a quest other than the credits.
        // Otherwise they fall through to a normal side slot below.
        if (spritename.Contains("tarrasque") || spritename.Contains("dragon")) {
            if (GameManager.Instance.CurrentQuest != null && GameManager.Instance.CurrentQuest.QuestNameId() != "Credits") {
                if (isEnemy) {
                    center.atlas = GetAtlasByMonsterName(spritename);
                    // The dragon reveal runs only while the background is not already the dragon
                    // void, so it fires once per swap.
                    if (spritename.Contains("dragon") && DrawBackground.Instance.currBackground != null && !DrawBackground.Instance.currBackground.name.Contains("Background_Dragonvoid")) {
                        RevealDragon();
                    }
                    center.spriteName = spritename.ToLower() + "-idle-1";
                } else {
                    center.atlas = monsterAtlas;
                    center.spriteName = spritename.ToLower();
                }

                // With a bottom pivot, the position is set to the top edge of the UI camera's view
                // and then lowered by one sprite height. This leaves the sprite's top at the
                // screen top before the pivot is switched.
                center.pivot = UIWidget.Pivot.Bottom;
                center.transform.position = new Vector3(0, NGUITools.GetWorldCorners(UICamera.currentCamera)[1].y);
                center.transform.localPosition += new Vector3(0, -center.height);
                if(spritename.Contains("dragon")) {
                    center.pivot = UIWidget.Pivot.Top;
                } else {
                    center.pivot = UIWidget.Pivot.Bottom;
                }

                center.MakePixelPerfect();
                center.gameObject.SetActive(true);

                // For the center slot, the anchor is the top of the main camera's view, moved down
                // by a quarter of the sprite height. For example, a height of 400 gives 100 units
                // down.
                helper.position = new Vector3(center.worldCenter.x, NGUITools.GetWorldCorners(Camera.main)[1].y);
                helper.localPosition -= new Vector3(0, Mathf.RoundToInt(center.height / 4f), 0);

                return helper.position;
            }
        }
        // Side slots only. Unknown names become a placeholder so that the sprite lookups below
        // find an entry.
        spritename = CheckIfSpriteExists(spritename, isEnemy);

        UISprite npcSprite = isLeft ? left : right;
        if(isEnemy) {
            npcSprite.atlas = monsterAtlas;
            // The save flag swaps any name containing "Troglodyte" for the pink variant. The check
            // is case-sensitive because it runs before lowercasing.
            if(SaveManager.Instance.CampaignSave.PinkTroglodytes && spritename.Contains("Troglodyte")) {
                npcSprite.spriteName = "pink-troglodyte-idle-1";
            } else {
                npcSprite.spriteName = spritename.ToLower() + "-idle-1";
            }
        } else {
            npcSprite.atlas = monsterAtlas;
            npcSprite.spriteName = spritename.ToLower();
        }

        // Resets the vertical offset, because the tarrasque adjustment below lowers the slot and
        // the slot is reused for later portraits.
        npcSprite.transform.SetLocalY(0);

        npcSprite.MakePixelPerfect();
        npcSprite.gameObject.SetActive(true);

        helper.position = new Vector3(npcSprite.worldCenter.x, npcSprite.worldCorners[1].y, 0);
		if(npcSprite.spriteName != Helper.EmptySprite && npcSprite.spriteName != Helper.EmptySprite+"-idle-1") {
       		helper.localPosition -= new Vector3(0,npcSprite.GetAtlasSprite().paddingTop,0);
		}

        if (spritename.ToLower().Contains("tarrasque") || spritename.ToLower().Contains("tarrasque")) {
            // A side-slot tarrasque and its anchor both drop by a quarter of the atlas sprite
            // height. For example, a height of 200 lowers them by 50.
            helper.localPosition -= new Vector3(0, npcSprite.GetAtlasSprite().height * 0.25f , 0);
            npcSprite.transform.localPosition -= new Vector3(0, npcSprite.GetAtlasSprite().height * 0.25f, 0);
        }

        return helper.position;
    }

    /// <summary>
    /// Returns the name unchanged when found; callers lowercase it later. "emptysprite" maps to
    /// Helper.EmptySprite. Enemies are looked up as "&lt;name&gt;-idle-1" and fall back to
    /// "bandit", while other characters fall back to "npc_ms_bling".
    /// </summary>
    private string CheckIfSpriteExists(string spritename, bool isEnemy) {
        if (spritename == "emptysprite") return Helper.EmptySprite;
        
        if (isEnemy) {
            string realspritename = spritename.ToLower() + "-idle-1";
            if (monsterAtlas.spriteList.FindIndex(X => X.name == realspritename) < 0) {
                Debug.Log("Monster atlas doesn't contain sprite: " + spritename);
                Debug.Log("Using place holder sprite");
                spritename = "bandit";
            }
        } else {
            if (monsterAtlas.spriteList.FindIndex(X => X.name == spritename.ToLower()) < 0) {
                Debug.Log("Npc atlas doesn't contain sprite: " + spritename);
                Debug.Log("Using place holder sprite");
                spritename = "npc_ms_bling";
            }
        }
        return spritename;
    }

    /// <summary>
    /// Does the same placement as ShowNpc but returns no anchor, and it does not reset the side
    /// slot's vertical offset.
    /// </summary>
    public void ActivateNPC(bool isLeft, string spritename, bool isEnemy) {
        gameObject.SetActive(true);

        if (spritename.Contains("tarrasque") || spritename.Contains("dragon")) {
            if (GameManager.Instance.CurrentQuest != null && GameManager.Instance.CurrentQuest.QuestNameId() != "Credits") {
                if (isEnemy) {
                    center.atlas = GetAtlasByMonsterName(spritename);
                    if (spritename.Contains("dragon") && DrawBackground.Instance.currBackground != null && !DrawBackground.Instance.currBackground.name.Contains("Background_Dragonvoid")) {
                        RevealDragon();
                    }
                    center.spriteName = spritename.ToLower() + "-idle-1";
                } else {
                    center.atlas = monsterAtlas;
                    center.spriteName = spritename.ToLower();
                }

                center.pivot = UIWidget.Pivot.Bottom;
                center.transform.position = new Vector3(0, NGUITools.GetWorldCorners(UICamera.currentCamera)[1].y );
                center.transform.localPosition += new Vector3(0, -center.height);
                if(spritename.Contains("dragon")) {
                    center.pivot = UIWidget.Pivot.Top;
                } else {
                    center.pivot = UIWidget.Pivot.Bottom;
                }

                center.MakePixelPerfect();
                center.gameObject.SetActive(true);
                return;
            }
        }
        spritename = CheckIfSpriteExists(spritename, isEnemy);

        if (isLeft) {
            if(isEnemy) {
                left.atlas = monsterAtlas;
                if(SaveManager.Instance.CampaignSave.PinkTroglodytes && spritename.Contains("Troglodyte")) {
                    left.spriteName = "pink-troglodyte-idle-1";
                } else {
                    left.spriteName = spritename.ToLower() + "-idle-1";
                }
            } else {
                left.atlas = monsterAtlas;
                left.spriteName = spritename.ToLower();
            }
			
            left.MakePixelPerfect();
            left.gameObject.SetActive(true);
        } else {
            if (isEnemy) {
                right.atlas = monsterAtlas;
                if (SaveManager.Instance.CampaignSave.PinkTroglodytes && spritename.Contains("Troglodyte")) {
                    right.spriteName = "pink-troglodyte-idle-1";
                } else {
                    right.spriteName = spritename.ToLower() + "-idle-1";
                }
            } else {
                right.atlas = monsterAtlas;
                right.spriteName = spritename.ToLower();
            }
			
            right.MakePixelPerfect();
            right.gameObject.SetActive(true);
        }

    }

    /// <summary>
    /// isDragon takes priority over isLeft. The center slot is hidden and the place background and
    /// music come back.
    /// </summary>
    public void HideNpc(bool isLeft, bool isDragon = false) {
        if(isDragon) {
            center.gameObject.SetActive(false);
            HideDragon();
        } else if (isLeft) {
            left.gameObject.SetActive(false);
        } else {
            right.gameObject.SetActive(false);
        }
    }

    public void Close() {
        // The background is restored only while a dragon is on screen and no dragon remains among
        // the battle monsters or in the current quest's battle list.
        if (center.gameObject.activeSelf && center.GetComponent<UISprite>().spriteName.Contains("dragon")) {
            if (!MasterManager.Instance.IsInBattleMode || (MasterManager.Instance.IsInBattleMode && GameManager.Instance.monsterManager.GetAllMonsters().Find(x => x.spriteName.Contains("dragon")) == null)) {
                if (GameManager.Instance.CurrentQuest == null || (GameManager.Instance.CurrentQuest != null && GameManager.Instance.CurrentQuest.battle.Find(x => x.spriteName.Contains("dragon")) == null)) {
                    HideDragon();
                }
            }
        }
        // HideDragon runs before the panel is deactivated because it starts a coroutine on this
        // component, which needs an active object.
        gameObject.SetActive(false);
        left.gameObject.SetActive(false);
        right.gameObject.SetActive(false);
        center.gameObject.SetActive(false);
    }

    /// <summary>
    /// The colour in the name chooses the atlas. For example, "red-dragon" gives "dragon2 atlas",
    /// and a tarrasque without blue, green, red or rainbow gives "dragon3 atlas". The result is
    /// null for other names, but both callers only reach this method for dragons or tarrasques.
    /// </summary>
    private UIAtlas GetAtlasByMonsterName(string spriteName) {
        UIAtlas atlas = null;
        if(spriteName.Contains("dragon") || spriteName.Contains("tarrasque")) {
            if(spriteName.Contains("blue") || spriteName.Contains("green")) {
                atlas = RuntimeAtlasLoader.GetAtlasByName("dragon atlas");
            } else if(spriteName.Contains("red") || spriteName.Contains("rainbow")) {
                atlas = RuntimeAtlasLoader.GetAtlasByName("dragon2 atlas");
            } else {
                atlas = RuntimeAtlasLoader.GetAtlasByName("dragon3 atlas");
            }
        }

        return atlas;
    }

    private void RevealDragon() {
        // Swaps to the dragon void background, fades the music over 3 seconds, and plays the
        // appearance sound immediately.
        StartCoroutine(DrawBackground.Instance.DoBackgroundSwapString("Background_Dragonvoid"));
        MediaLibrary.Instance.FadeOutMusic(3f);
        MediaLibrary.Instance.PlayAudio("dragon-appears", 0f);
    }

    private void HideDragon() {
        // The destroyed-object and active checks matter because StartCoroutine cannot run on an
        // inactive or destroyed component. In that case the background is simply left as it is.
        if(this != null && this.gameObject.activeInHierarchy) {
            StartCoroutine(DrawBackground.Instance.DoBackgroundSwapString(GameManager.Instance.placeGO.backgroundImage));
            MediaLibrary.Instance.PlayMusicFromPlace(false);
        }
    }
}
