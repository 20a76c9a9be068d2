/*
 * Defines the concrete UI states of the panel state machine, each naming the panels it turns on
 * and the states it may move to next. Every GetSpecificEnabledPanels override starts from the base
 * class list and appends its own panel names, so inherited panels come first.
 * GetPossibleTransitions returns the PanelStates values allowed as the next state, with Back used
 * as a target by several states; classes that don't override it fall back to the base version.
 * Victory, Handbook and CloudSave record their panel name in ownPanel on Enter, and Handbook,
 * UseItem and CloudSave set includeAllPanelsFromPreviousState before building their list.
 */
using UnityEngine;
using System.Collections.Generic;

namespace States {
	public class CraftingWide : PanelState {
		protected override List<string> GetSpecificEnabledPanels () {
			List<string> toReturn = base.GetSpecificEnabledPanels();
			// Appended after the base panels, so the base entries keep their order ahead of this
			// one.
			toReturn.AddRange (new List<string> () { "Panel-CraftingWide" });
			return toReturn;
		}

		public override List<PanelStates> GetPossibleTransitions () {
			// DungeonMasterMenu is the only exit, with no Back entry, unlike Search or Dungeon.
			return new List<PanelStates> () { PanelStates.DungeonMasterMenu };

		}
	}

	/// <summary>
	/// Enables the same Panel-NewShop as Stash and has the same single exit, so the two states
	/// differ only by class.
	/// </summary>
	public class Enchanter : PanelState {
		protected override List<string> GetSpecificEnabledPanels () {
			List<string> toReturn = base.GetSpecificEnabledPanels ();
			toReturn.AddRange (new List<string> () { "Panel-NewShop" });
			return toReturn;
		}

		public override List<PanelStates> GetPossibleTransitions () {
			return new List<PanelStates> () { PanelStates.DungeonMasterMenu };

		}
	}

	public class CreateBattleMenu : PanelState {
		protected override List<string> GetSpecificEnabledPanels () {
			List<string> toReturn = base.GetSpecificEnabledPanels ();
			toReturn.AddRange (new List<string> () { "Panel-Battle" });
			return toReturn;
		}

		public override List<PanelStates> GetPossibleTransitions () {
			// Bestiary lists CreateBattleMenu among its own exits, so these two states can move
			// back and forth.
			return new List<PanelStates> () { PanelStates.DungeonMasterMenu, PanelStates.BattleMode, PanelStates.Bestiary };
		}
	}

	public class BattleMode : PanelState {
		protected override List<string> GetSpecificEnabledPanels () {
			List<string> toReturn = base.GetSpecificEnabledPanels ();
			toReturn.AddRange (new List<string> () { "Panel-CombatEffects" });
			return toReturn;
		}
		public override List<PanelStates> GetPossibleTransitions () {
			// There is no Back or DungeonMasterMenu here, so a battle is left only through
			// Victory, Defeat, Background or CharacterSheet.
			return new List<PanelStates> () { PanelStates.Victory, PanelStates.Defeat, PanelStates.Background, PanelStates.CharacterSheet };
		}
	}

	public class Victory : PopupPanel {
		
		/// <summary>
		/// Does not call base.Enter; it sets the popup flag and panel name itself, and
		/// GetSpecificEnabledPanels below appends ownPanel, so a list built before Enter runs gets
		/// whatever ownPanel held earlier.
		/// </summary>
		public override void Enter () {
			isPopUp = true;
			ownPanel = "Panel-Victory";
		}
		
		/// <summary>
		/// The empty body means the PopupPanel Leave logic does not run when leaving this state.
		/// </summary>
		public override void Leave () {
			
		}
		
		protected override List<string> GetSpecificEnabledPanels () {
			List<string> toReturn = base.GetSpecificEnabledPanels ();
			toReturn.AddRange (new List<string> () { ownPanel });
			return toReturn;
		}
		
		public override List<PanelStates> GetPossibleTransitions () {
			return new List<PanelStates> () { PanelStates.Background, PanelStates.Settings };
		}
	}

	public class Defeat : PanelState {
		protected override List<string> GetSpecificEnabledPanels () {
			List<string> toReturn = base.GetSpecificEnabledPanels ();
			toReturn.AddRange (new List<string> () { "Panel-Defeat"});
			return toReturn;
		}
		public override List<PanelStates> GetPossibleTransitions () {
			// Defeat leads on to GameOver, which in turn offers GetGold.
			return new List<PanelStates> () { PanelStates.Background, PanelStates.GameOver };
		}
	}

	public class GameOver : PanelState {
		protected override List<string> GetSpecificEnabledPanels () {
			List<string> toReturn = base.GetSpecificEnabledPanels ();
			toReturn.AddRange (new List<string> () { "Panel-GameOver"});
			return toReturn;
		}
		public override List<PanelStates> GetPossibleTransitions () {
			return new List<PanelStates> () { PanelStates.Background, PanelStates.MainMenu, PanelStates.GetGold };
		}
	}

	public class GetGold : PanelState {
		protected override List<string> GetSpecificEnabledPanels () {
			List<string> toReturn = base.GetSpecificEnabledPanels();
			toReturn.AddRange(new List<string>() {"Panel-GetGold"});
			return toReturn;
		}
		
		public override List<PanelStates> GetPossibleTransitions () {
			// Back is always offered, and Background is added only when the previous state was
			// GameOver: entered from GameOver the result is Back then Background, while from any
			// other state it is Back alone.
			List<PanelStates> toReturn = new List<PanelStates> () { PanelStates.Back };

			if(prevState.stateEnum == PanelStates.GameOver) {
				toReturn.Add( PanelStates.Background ) ;
			}
			
			return toReturn;
		}
	}

	public class Dungeon : PanelState {
		protected override List<string> GetSpecificEnabledPanels () {
			List<string> toReturn = base.GetSpecificEnabledPanels ();
			toReturn.AddRange (new List<string> () { "Panel-Dungeon" });
			return toReturn;
		}
		public override List<PanelStates> GetPossibleTransitions () {
			// Besides Back, BattleMode is the only move out of the dungeon.
			List<PanelStates> toReturn = new List<PanelStates> () { 
				PanelStates.Back,
				PanelStates.BattleMode
			} ;

			return toReturn;
		}
	}

	public class ResetPlayer : PanelState {
		protected override List<string> GetSpecificEnabledPanels () {
			List<string> toReturn = base.GetSpecificEnabledPanels ();

			// The tavern panel is added only when Tavern appears anywhere in ScreenHelper's
			// history stack, and it is added before Panel-NewPlayer, so the list ends with the
			// new-player panel either way.
			if( ScreenHelper.Instance.HistoryStackIncludes(PanelStates.Tavern) ) {
				toReturn.Add("Panel-Tavern");
			}
			
			toReturn.AddRange (new List<string> () { "Panel-NewPlayer" });
			return toReturn;
		}
		public override List<PanelStates> GetPossibleTransitions () {
			// Tavern is offered as a target whether or not it was in the history stack.
			return new List<PanelStates> () { PanelStates.Tavern, PanelStates.Back } ;
		}
	}

	public class Search : PanelState {
		protected override List<string> GetSpecificEnabledPanels () {
			List<string> toReturn = base.GetSpecificEnabledPanels ();
			toReturn.AddRange (new List<string> () { "Panel-Search"});
			return toReturn;
		}
		public override List<PanelStates> GetPossibleTransitions () {
			return new List<PanelStates> () { PanelStates.Back };
		}
	}

	public class SecretEncounterPanel : PanelState {
		protected override List<string> GetSpecificEnabledPanels () {
			List<string> toReturn = base.GetSpecificEnabledPanels ();
			toReturn.AddRange (new List<string> () {
				"Panel-SecretEncounter"
			});
			return toReturn;
		}
		public override List<PanelStates> GetPossibleTransitions () {
			return new List<PanelStates> () { PanelStates.Back };
		}
	}

	public class RedeemCode : PanelState {
		protected override List<string> GetSpecificEnabledPanels () {
			List<string> toReturn = base.GetSpecificEnabledPanels();
			// Both panels are enabled together, in this order.
			toReturn.AddRange(new List<string>() {"Panel-Cheats", "Panel-RedeemCode"});
			return toReturn;
		}
		
		public override List<PanelStates> GetPossibleTransitions () {
			List<PanelStates> toReturn = new List<PanelStates> () { PanelStates.Back } ;
			
			return toReturn;
		}
	}

	public class Stash : PanelState {
		protected override List<string> GetSpecificEnabledPanels () {
			List<string> toReturn = base.GetSpecificEnabledPanels ();
			toReturn.AddRange (new List<string> () { "Panel-NewShop" });
			return toReturn;
		}

		public override List<PanelStates> GetPossibleTransitions () {
			return new List<PanelStates> () { PanelStates.DungeonMasterMenu };
		}
	}

	public class StashWide : PanelState {
		protected override List<string> GetSpecificEnabledPanels () {
			List<string> toReturn = base.GetSpecificEnabledPanels ();
			// The wide variant uses its own panel name rather than the Panel-NewShop shared by
			// Stash and Enchanter.
			toReturn.AddRange (new List<string> () { "Panel-NewShopWide" });
			return toReturn;
		}

		public override List<PanelStates> GetPossibleTransitions () {
			return new List<PanelStates> () { PanelStates.DungeonMasterMenu };
		}
	}

	public class Bestiary  : PanelState {
		protected override List<string> GetSpecificEnabledPanels () {
			List<string> toReturn = base.GetSpecificEnabledPanels ();
			toReturn.AddRange (new List<string> () { "Panel-MonsterManual" });
			return toReturn;
		}
		public override List<PanelStates> GetPossibleTransitions () {
			return new List<PanelStates> () { PanelStates.Back, PanelStates.CreateBattleMenu };
		}
	}

	public class Handbook : PopupPanel {
		public override void Enter () {
			// base.Enter runs first and ownPanel is set afterwards, so this name replaces any
			// value base.Enter assigned.
			base.Enter ();
			ownPanel = "Panel-PlayersHandbook";
		}
		
		protected override List<string> GetSpecificEnabledPanels () {
			// Set before the base call so the flag is already in place when the base list is
			// built; nothing here resets it, so it stays set on this object afterwards.
			includeAllPanelsFromPreviousState = true;
			List<string> toReturn = base.GetSpecificEnabledPanels ();
			// The same string as ownPanel is written out directly, so this list does not depend on
			// Enter having run first.
			toReturn.AddRange (new List<string> () { "Panel-PlayersHandbook"});
			return toReturn;
		}
	}

	/// <summary>
	/// Both overrides only forward to PopupPanel, and no ownPanel is assigned.
	/// </summary>
	public class Popup : PopupPanel {		// generic popup doesn't do much
		
		public override void Enter () {
			base.Enter ();
		}
		
		protected override List<string> GetSpecificEnabledPanels () {
			return base.GetSpecificEnabledPanels ();
		}
	}

	/// <summary>
	/// Sets the same flag as Handbook before the base call; this class and the three after it do
	/// not override GetPossibleTransitions, so their exits come from PanelState.
	/// </summary>
	public class UseItem : PanelState {
		protected override List<string> GetSpecificEnabledPanels () {
			includeAllPanelsFromPreviousState = true;
			List<string> toReturn = base.GetSpecificEnabledPanels ();
			toReturn.AddRange (new List<string> () { "Panel-PlayerUseItem"});
			return toReturn;
		}
	}

	public class Magazine : PanelState {
		
		protected override List<string> GetSpecificEnabledPanels () {
			List<string> toReturn = base.GetSpecificEnabledPanels ();
			toReturn.AddRange (new List<string> () { "Panel-Magazine" });
			return toReturn;
		}
	}

	public class DailyChallenge : PanelState {
		protected override List<string> GetSpecificEnabledPanels () {
			List<string> toReturn = base.GetSpecificEnabledPanels ();
			toReturn.AddRange (new List<string> () { "Panel-DailyChallenge" });
			return toReturn;
		}
	}

	public class GoodieShop : PanelState {
		protected override List<string> GetSpecificEnabledPanels () {
			List<string> toReturn = base.GetSpecificEnabledPanels ();
			toReturn.AddRange (new List<string> () { "Panel-GoodieShop" });
			return toReturn;
		}
	}

	public class CloudSave : PopupPanel {
		
		public override void Enter () {
			base.Enter ();
			// Follows the same order as Handbook, with base.Enter first and then the panel name.
			ownPanel = "Panel-CloudConflict";
		}

		protected override List<string> GetSpecificEnabledPanels () {
			// Set before the base call, as in Handbook, so the base list is built with the flag
			// already true.
			includeAllPanelsFromPreviousState = true;
			List<string> toReturn = base.GetSpecificEnabledPanels ();
			toReturn.AddRange (new List<string> () { "Panel-CloudConflict" });
			return toReturn;
		}
	}
}
