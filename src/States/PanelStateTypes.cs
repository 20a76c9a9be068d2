/*
 * Defines the states of the UI panel state machine. Each state reports which named panels should
 * be visible and which PanelStates it may move to next. GetEnabledPanels starts from shared
 * default panels and adds the state's own panels from GetSpecificEnabledPanels. It then adds any
 * optional defaults and drops the HUD when the state asks for that. A state can also take on its
 * predecessor's specific panels through prevState. PopupPanel states pause the game and force
 * input on in Enter, and undo both in Leave.
 */
using System.Collections.Generic;

namespace States
{
    public abstract class PanelState
    {
        /// <summary>
        /// When set and prevState exists, the previous state's specific panels come before this
        /// state's own. If that state also sets the flag, its own predecessor's panels are included
        /// too, and so on back through the chain.
        /// </summary>
        protected bool includeAllPanelsFromPreviousState = false;
        /// <summary>
        /// Subclasses set this inside GetSpecificEnabledPanels, which GetEnabledPanels calls before
        /// it checks the flag, so it takes effect in the same call. Nothing here resets it to
        /// false.
        /// </summary>
        protected bool hideHUD = false;

        public PanelStates stateEnum;
        /// <summary>
        /// Only read when includeAllPanelsFromPreviousState is true.
        /// </summary>
        public PanelState prevState;
        public bool isPopUp = false;
        /// <summary>
        /// Assigned by Settings.Enter; other states here leave it null.
        /// </summary>
        public string ownPanel;
        /// <summary>
        /// PopupPanel reads this through ScreenHelper.Instance.StateObject, not through its own
        /// instance. Map, TravelMode and Cheats clear it before base.Enter.
        /// </summary>
        public bool allowPause = true;

        protected bool includeOptionalDefaults = true;

        /// <summary>
        /// Every state starts from this list, except Credits, which replaces GetEnabledPanels
        /// entirely.
        /// </summary>
        private static List<string> _defaultPanels = new List<string> {
            "Panel-StatusBar",
            "Panel-HUD",
            "Panel-Scene",
            "Panel-Background",
        };

        /// <summary>
        /// Panels in the list are added if includeOptionalDefaults is true
        /// </summary>
        private static List<string> _optionalDefaultPanels = new List<string> {
        };

        public virtual void Enter() { }
        public virtual void Leave() { }

        /// <summary>
        /// Order is defaults, then specific panels, then optional defaults, and duplicates are
        /// kept. Remove takes out only the first "Panel-HUD", which is the one from the defaults.
        /// For example, MainMenu yields StatusBar, Scene, Background, Menu.
        /// </summary>
        public virtual List<string> GetEnabledPanels()
        {
            List<string> panels = new List<string>(_defaultPanels);
            panels.AddRange(GetSpecificEnabledPanels());

            // The optional list is empty, so this flag adds nothing at present.
            if (includeOptionalDefaults)
                panels.AddRange(_optionalDefaultPanels);
            
            if (hideHUD)
                panels.Remove("Panel-HUD");
            
            
            return panels;
        }
        /// <summary>
        /// Overrides call this first and append their own names, so inherited panels stay ahead of
        /// the state's own. With the flag off, this returns an empty list.
        /// </summary>
        protected virtual List<string> GetSpecificEnabledPanels()
        {
            List<string> panels = new List<string>();

            if (includeAllPanelsFromPreviousState && prevState != null)
            {
                var statePanels = prevState.GetSpecificEnabledPanels();
                panels.AddRange(statePanels);
            }

            return panels;
        }
        /// <summary>
        /// With no override, a state allows no transitions at all.
        /// </summary>
        public virtual List<PanelStates> GetPossibleTransitions()
        {
            return new List<PanelStates>();
        }
    }

    /// <summary>
    /// Pauses the game and saves and forces input on while the popup is open, then restores both on
    /// Leave. The two calls pair up only if StateObject.allowPause has the same value at Enter and
    /// at Leave.
    /// </summary>
    public abstract class PopupPanel : PanelState
    {
        /// <summary>
        /// Starts as true, so if Enter skipped saving, Leave would enable input.
        /// </summary>
        protected bool inputBefore = true;

        public override void Enter()
        {
            base.Enter();

            isPopUp = true;

            if (ScreenHelper.Instance.StateObject.allowPause)
            {
                Helper.PauseGame(true);
                // The input state is read before it is forced on, so Leave can restore what the
                // player had before the popup.
                inputBefore = GameManager.InputEnabled;
                GameManager.EnableInput(true);
            }
        }
        public override void Leave()
        {
            if (ScreenHelper.Instance.StateObject.allowPause)
            {
                Helper.PauseGame(false);
                GameManager.EnableInput(inputBefore);
            }
        }
    }
    /// <summary>
    /// Shows only the default panels and can only move to the main menu.
    /// </summary>
    public class Start : PanelState
    {
        public override List<PanelStates> GetPossibleTransitions()
        {
            List<PanelStates> transitions = new List<PanelStates>();
            
            transitions.Add(PanelStates.MainMenu);

            return transitions;
        }
    }
    public class Credits : PanelState
    {
        /// <summary>
        /// Builds the list from scratch, so none of the defaults, the HUD included, appear on the
        /// credits screen.
        /// </summary>
        public override List<string> GetEnabledPanels()
        {
            List<string> panels = new List<string>();
            panels.Add("Panel-Credits");
            return panels;
        }

        public override List<PanelStates> GetPossibleTransitions()
        {
            List<PanelStates> transitions = new List<PanelStates>();
			transitions.Add(PanelStates.MainMenu);
			transitions.Add(PanelStates.Settings);
			transitions.Add(PanelStates.Background);
			transitions.Add(PanelStates.DungeonMasterMenu);

            return transitions;
        }
    }
    public class MainMenu : PanelState
    {
        /// <summary>
        /// Setting hideHUD before building the list removes the HUD in the same GetEnabledPanels
        /// call. LoadGame and NewGame do the same.
        /// </summary>
        protected override List<string> GetSpecificEnabledPanels()
        {
            hideHUD = true;

            var panels = base.GetSpecificEnabledPanels();
            panels.AddRange(new List<string>{
                "Panel-Menu",
            });
            return panels;
        }

        public override List<PanelStates> GetPossibleTransitions()
        {
            List<PanelStates> transitions = new List<PanelStates>();

            transitions.Add(PanelStates.NewGame);
            transitions.Add(PanelStates.LoadGame);
            transitions.Add(PanelStates.Settings);
            transitions.Add(PanelStates.Shop);
            transitions.Add(PanelStates.ExitApp);

            return transitions;
        }
    }
    public class LoadGame : PanelState
    {
        protected override List<string> GetSpecificEnabledPanels()
        {
            hideHUD = true;

            var panels = base.GetSpecificEnabledPanels();
            panels.AddRange(new List<string>{
                "Panel-LoadGame"
            });
            return panels;
        }

        public override List<PanelStates> GetPossibleTransitions()
        {
            List<PanelStates> transitions = new List<PanelStates>();

            transitions.Add(PanelStates.MainMenu);
            transitions.Add(PanelStates.Background);

            return transitions;
        }
    }
    public class NewGame : PanelState
    {
        protected override List<string> GetSpecificEnabledPanels()
        {
            hideHUD = true;
            var panels = base.GetSpecificEnabledPanels();
            panels.AddRange(new List<string>{
                "Panel-OverrideGame"
            });
            return panels;
        }

        public override List<PanelStates> GetPossibleTransitions()
        {
            List<PanelStates> transitions = new List<PanelStates>();

            transitions.Add(PanelStates.MainMenu);
            transitions.Add(PanelStates.DungeonMasterMenu);

            return transitions;
        }
    }
    /// <summary>
    /// Has no panels of its own, so it shows the defaults with the HUD.
    /// </summary>
    public class Background : PanelState
    {
        public override List<PanelStates> GetPossibleTransitions()
        {
            List<PanelStates> transitions = new List<PanelStates>();

            transitions.Add(PanelStates.MainMenu);
            transitions.Add(PanelStates.Shop);
            transitions.Add(PanelStates.DungeonMasterMenu);
            transitions.Add(PanelStates.CreateCharacter);
            transitions.Add(PanelStates.CharacterSheet);
            transitions.Add(PanelStates.SecretEncounter);
            
            return transitions;
        }
    }
    /// <summary>
    /// Hub state with the widest set of transitions; most feature screens listed here lead back to
    /// it.
    /// </summary>
    public class DungeonMasterMenu : PanelState
    {
        protected override List<string> GetSpecificEnabledPanels()
        {
            var panels = base.GetSpecificEnabledPanels();
            panels.AddRange(new List<string>{
                "Panel-Master"
            });
            return panels;
        }

        public override List<PanelStates> GetPossibleTransitions()
        {
            List<PanelStates> transitions = new List<PanelStates>();
            
            transitions.Add(PanelStates.Background);
            transitions.Add(PanelStates.CharacterSheet);
            transitions.Add(PanelStates.CreateCharacter);
            transitions.Add(PanelStates.CreateBattleMenu);
            transitions.Add(PanelStates.Tavern);
            transitions.Add(PanelStates.Shop);
            transitions.Add(PanelStates.Crafting);
            transitions.Add(PanelStates.Rest);
            transitions.Add(PanelStates.Settings);
            transitions.Add(PanelStates.QuestMenu);
            transitions.Add(PanelStates.Map);
			transitions.Add(PanelStates.Dungeon);
			transitions.Add(PanelStates.Search);
			transitions.Add(PanelStates.Stash);
			transitions.Add(PanelStates.SecretEncounter);

            return transitions;
        }
    }
    public class CharacterSheet : PanelState
    {
        protected override List<string> GetSpecificEnabledPanels()
        {
            var panels = base.GetSpecificEnabledPanels();

            // Keeps the tavern panel visible under the sheet when a Tavern state is anywhere in
            // the history. It is added before the sheet's own panel. CreateCharacter, Inventory
            // and PlayerSheetWide use the same test.
            if (ScreenHelper.Instance.HistoryStackIncludes(PanelStates.Tavern))
                panels.Add("Panel-Tavern");

            panels.AddRange(new List<string> {
                        "Panel-PlayerSheet",
                });
            return panels;
        }

        public override List<PanelStates> GetPossibleTransitions()
        {
            List<PanelStates> transitions = new List<PanelStates>();

            transitions.Add(PanelStates.Inventory);
            // Back leaves the choice of target to whatever handles transitions, rather than naming
            // a fixed state.
            transitions.Add(PanelStates.Back);

            return transitions;
        }
    }
    /// <summary>
    /// Reachable from and leading to character screens, which is why those screens check the
    /// history for Tavern.
    /// </summary>
    public class Tavern : PanelState
    {
        protected override List<string> GetSpecificEnabledPanels()
        {
            var panels = base.GetSpecificEnabledPanels();
            panels.AddRange(new List<string> {
                        "Panel-Tavern"
                });
            return panels;
        }

        public override List<PanelStates> GetPossibleTransitions()
        {
            List<PanelStates> transitions = new List<PanelStates>();

            transitions.Add(PanelStates.CreateCharacter);
            transitions.Add(PanelStates.CharacterSheet);
            transitions.Add(PanelStates.DungeonMasterMenu);
            transitions.Add(PanelStates.ResetPlayer);

            return transitions;
        }
    }
    public class CreateCharacter : PanelState
    {
        protected override List<string> GetSpecificEnabledPanels()
        {
            var panels = base.GetSpecificEnabledPanels();

            // Same tavern check as CharacterSheet, here for the new player panel.
            if (ScreenHelper.Instance.HistoryStackIncludes(PanelStates.Tavern))
                panels.Add("Panel-Tavern");

            panels.AddRange(new List<string> {
                        "Panel-NewPlayer"
                });
            return panels;
        }

        public override List<PanelStates> GetPossibleTransitions()
        {
            List<PanelStates> transitions = new List<PanelStates>();

            transitions.Add(PanelStates.Inventory);
            transitions.Add(PanelStates.Back);

            return transitions;
        }
    }
    /// <summary>
    /// Shows the "Panel-PlayerStash" screen, which StashItemDrag uses as its IStash when not on PC.
    /// </summary>
    public class Inventory : PanelState
    {
        protected override List<string> GetSpecificEnabledPanels()
        {
            var panels = base.GetSpecificEnabledPanels();

            if (ScreenHelper.Instance.HistoryStackIncludes(PanelStates.Tavern))
                panels.Add("Panel-Tavern");

            panels.AddRange(new List<string> {
                        "Panel-PlayerStash",
                });
            return panels;
        }

        public override List<PanelStates> GetPossibleTransitions()
        {
            List<PanelStates> transitions = new List<PanelStates>();

            transitions.Add(PanelStates.Back);

            return transitions;
        }
    }
    /// <summary>
    /// Shows "Panel-PlayerSheetWide", one of the two screens StashItemDrag checks for on PC.
    /// </summary>
    public class PlayerSheetWide : PanelState
    {
        protected override List<string> GetSpecificEnabledPanels()
        {
            var panels = base.GetSpecificEnabledPanels();

            if (ScreenHelper.Instance.HistoryStackIncludes(PanelStates.Tavern))
                panels.Add("Panel-Tavern");

            panels.AddRange(new List<string> {
                        "Panel-PlayerSheetWide"
                });
            return panels;
        }

        public override List<PanelStates> GetPossibleTransitions()
        {
            List<PanelStates> transitions = new List<PanelStates>();

            transitions.Add(PanelStates.Back);

            return transitions;
        }
    }
    /// <summary>
    /// The only PopupPanel subclass here, so opening settings pauses the game unless the current
    /// state object forbids pausing.
    /// </summary>
    public class Settings : PopupPanel
    {
        public override void Enter()
        {
            base.Enter();
            // Assigned after base.Enter has paused the game and forced input on.
            ownPanel = "Panel-System";
        }

        protected override List<string> GetSpecificEnabledPanels()
        {
            var panels = base.GetSpecificEnabledPanels();
            panels.AddRange(new List<string>{
                "Panel-System"
            });
            return panels;
        }

        public override List<PanelStates> GetPossibleTransitions()
        {
            List<PanelStates> transitions = new List<PanelStates>();

            transitions.Add(PanelStates.MainMenu);
			transitions.Add(PanelStates.RedeemCode);
			transitions.Add(PanelStates.Back);
			transitions.Add(PanelStates.HotkeySettings);
			transitions.Add(PanelStates.ScreenSettings);

            return transitions;
        }
    }
	/// <summary>
	/// Derives from PanelState, not PopupPanel, so opening it neither pauses nor changes input.
	/// HudSettings and ScreenSettings are the same.
	/// </summary>
	public class HotkeySettings : PanelState
	{
		protected override List<string> GetSpecificEnabledPanels()
		{
			var panels = base.GetSpecificEnabledPanels();
			panels.AddRange(new List<string>{
				"Panel-HotkeySettings"
			});
			return panels;
		}
		
		public override List<PanelStates> GetPossibleTransitions()
		{
			List<PanelStates> transitions = new List<PanelStates>();
			transitions.Add(PanelStates.Settings);
			transitions.Add(PanelStates.Back);
			return transitions;
		}
	}
    public class HudSettings : PanelState
    {
        protected override List<string> GetSpecificEnabledPanels()
        {
            var panels = base.GetSpecificEnabledPanels();
            panels.AddRange(new List<string>{
                "Panel-HudSettings"
            });
            return panels;
        }

        public override List<PanelStates> GetPossibleTransitions()
        {
            List<PanelStates> transitions = new List<PanelStates>();
            transitions.Add(PanelStates.Settings);
            transitions.Add(PanelStates.Back);
            return transitions;
        }
    }
    public class ScreenSettings : PanelState
    {
        protected override List<string> GetSpecificEnabledPanels()
        {
            var panels = base.GetSpecificEnabledPanels();
            panels.AddRange(new List<string>{
                "Panel-ScreenSettings"
            });
            return panels;
        }

        public override List<PanelStates> GetPossibleTransitions()
        {
            List<PanelStates> transitions = new List<PanelStates>();
            transitions.Add(PanelStates.Settings);
            transitions.Add(PanelStates.Back);
            return transitions;
        }
    }
    /// <summary>
    /// Plain PanelState, so base.Enter does nothing. Clearing allowPause only matters to popups
    /// that read it through StateObject.
    /// </summary>
    public class Cheats : PanelState
    {
        public override void Enter()
        {
            // Set before base.Enter so the flag is already false by the time anything reads it.
            // Map and TravelMode use the same order.
            allowPause = false;
            base.Enter();
        }

        protected override List<string> GetSpecificEnabledPanels()
        {
            var panels = base.GetSpecificEnabledPanels();
            panels.AddRange(new List<string>{
                "Panel-Cheats"
            });
            return panels;
        }

        public override List<PanelStates> GetPossibleTransitions()
        {
            List<PanelStates> transitions = new List<PanelStates>();
            transitions.Add(PanelStates.Settings);
            transitions.Add(PanelStates.Back);
            return transitions;
        }
    }
    /// <summary>
    /// Shows "Panel-NewShop"; ShopWide below shows the wide variant that StashItemDrag can use as
    /// its IStash.
    /// </summary>
    public class Shop : PanelState
    {
        protected override List<string> GetSpecificEnabledPanels()
        {
            var panels = base.GetSpecificEnabledPanels();
            panels.AddRange(new List<string>{
                "Panel-NewShop"
            });
            return panels;
        }

        public override List<PanelStates> GetPossibleTransitions()
        {
            List<PanelStates> transitions = new List<PanelStates>();
            transitions.Add(PanelStates.DungeonMasterMenu);
            return transitions;
        }
    }
    public class ShopWide : PanelState
    {
        protected override List<string> GetSpecificEnabledPanels()
        {
            var panels = base.GetSpecificEnabledPanels();
            panels.AddRange(new List<string>{
                "Panel-NewShopWide"
            });
            return panels;
        }

        public override List<PanelStates> GetPossibleTransitions()
        {
            List<PanelStates> transitions = new List<PanelStates>();
            transitions.Add(PanelStates.DungeonMasterMenu);
            return transitions;
        }
    }
    /// <summary>
    /// Picks the panel from the current quest each time panels are computed.
    /// </summary>
    public class QuestMenu : PanelState
    {
        protected override List<string> GetSpecificEnabledPanels()
        {
            var panels = base.GetSpecificEnabledPanels();
            if (GameManager.Instance.CurrentQuest != null)
                panels.Add("Panel-Quest");
            else
            {
                // Side effect on every call with no quest: the create screen is put out of quest
                // mode before it is shown.
                ScreenHelper.Instance.GetScreen("Panel-QuestCreate").GetComponent<QuestCreateScreen>().QuestMode = false;
                panels.Add("Panel-QuestCreate");
            }

            return panels;
        }
        public override List<PanelStates> GetPossibleTransitions()
        {
            List<PanelStates> transitions = new List<PanelStates>();
            transitions.Add(PanelStates.Background);
            transitions.Add(PanelStates.DungeonMasterMenu);
            transitions.Add(PanelStates.Map);
            transitions.Add(PanelStates.CreateBattleMenu);
            transitions.Add(PanelStates.Victory);
            return transitions;
        }
    }
    /// <summary>
    /// Map and TravelMode show the same "Panel-Map" and differ only in their transitions.
    /// </summary>
    public class Map : PanelState
    {
        public override void Enter()
        {
            allowPause = false;
            base.Enter();
        }

        protected override List<string> GetSpecificEnabledPanels()
        {
            var panels = base.GetSpecificEnabledPanels();
            panels.AddRange(new List<string>{
                "Panel-Map"
            });
            return panels;
        }
        public override List<PanelStates> GetPossibleTransitions()
        {
            List<PanelStates> transitions = new List<PanelStates>();
            transitions.Add(PanelStates.DungeonMasterMenu);
            transitions.Add(PanelStates.TravelMode);
            return transitions;
        }
    }
    public class TravelMode : PanelState
    {
        public override void Enter()
        {
            allowPause = false;
            base.Enter();
        }

        protected override List<string> GetSpecificEnabledPanels()
        {
            var panels = base.GetSpecificEnabledPanels();
            panels.AddRange(new List<string>{
                "Panel-Map"
            });
            return panels;
        }
        public override List<PanelStates> GetPossibleTransitions()
        {
            List<PanelStates> transitions = new List<PanelStates>();
			transitions.Add(PanelStates.DungeonMasterMenu);
			transitions.Add(PanelStates.BattleMode);
            return transitions;
        }
    }
    /// <summary>
    /// Can go Back or straight into BattleMode.
    /// </summary>
    public class Rest : PanelState
    {
        protected override List<string> GetSpecificEnabledPanels()
        {
            var panels = base.GetSpecificEnabledPanels();
            panels.AddRange(new List<string>{
                "Panel-Rest"
            });
            return panels;
        }
        public override List<PanelStates> GetPossibleTransitions()
        {
            List<PanelStates> transitions = new List<PanelStates>();
			transitions.Add(PanelStates.Back);
			transitions.Add(PanelStates.BattleMode);
            return transitions;
        }
    }
    /// <summary>
    /// Shows only the crafting panel on top of the defaults and returns only to the dungeon master
    /// menu.
    /// </summary>
    public class Crafting : PanelState
    {
        protected override List<string> GetSpecificEnabledPanels()
        {
            var panels = base.GetSpecificEnabledPanels();
            panels.AddRange(new List<string>{
                "Panel-Crafting",
            });
            return panels;
        }
        public override List<PanelStates> GetPossibleTransitions()
        {
            List<PanelStates> transitions = new List<PanelStates>();
            transitions.Add(PanelStates.DungeonMasterMenu);
            return transitions;
        }
    }
}
