/*
 * Builds and drives the on-screen status panels for party members and monsters. Start creates five
 * player panels placed under the game's chairs, seven hidden monster panels and a hidden
 * terrain-effect panel, then subscribes to static Character, GameManager and DrawBackground
 * events. After that, HP, MP, XP, level, condition and death changes refresh only the panel of the
 * character concerned. Panels are indexed by the character's Position, and GetHUD turns a
 * character into its panel or null. UpdateHUD switches the whole panel between battle and
 * non-battle layouts, and does nothing until Start has set _panel.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;


public class HUD : MonoBehaviour {
	/// <summary>
	/// Capacity matches the seven monster panels created in Start. Both lists are indexed directly
	/// by Character.Position.
	/// </summary>
	private List<MonsterHUD> monsterHUDs = new List<MonsterHUD>(7);
	private List<PlayerHUD> playerHUDs = new List<PlayerHUD>(5);

	public GameObject terrainEffectHudPrefab;
	public GameObject monsterHudPrefab;
	public GameObject playerHudPrefab;
	/// <summary>
	/// Indexed by (int)character.enemySize in UpdateBattleHUDs, so it needs an entry for every
	/// enemy size that can appear in battle.
	/// </summary>
	public List<int> healthBarWidths;

	[SerializeField]
	private int _monsterHudMaxYBackrow = 140;
	[SerializeField]
	private int _monsterHudMinYBackRow = 120;
	[SerializeField]
	private int _monsterHudMaxYFrontrow = 100;

	[SerializeField]
	
	private int _baseDepth = 57;
	[SerializeField]
	private int _battleDepth = 60;



	[HideInInspector] public TerrainEffectHud terrainEffectHud;

	/// <summary>
	/// Stays null until Start runs. OnEnable runs before Start, so the first UpdateHUD from
	/// OnEnable returns early, and Start calls UpdateHUD itself at the end.
	/// </summary>
	UIPanel _panel;

	void Start () {
		_panel = GetComponent<UIPanel>();
		var terrainEffectHudGo = Instantiate(terrainEffectHudPrefab) as GameObject;
		terrainEffectHud = terrainEffectHudGo.GetComponent<TerrainEffectHud>();
		terrainEffectHud.transform.parent = transform;
		terrainEffectHud.transform.localScale = Vector3.one;
		terrainEffectHud.name = terrainEffectHudPrefab.name;
		// Created before the final UpdateHUD call because the non-battle path reaches
		// HideBattleHUD, which calls ClearAndHide on this panel.
		terrainEffectHud.gameObject.SetActive(false);

		for (int i = 0; i < 5; i++) {
			var newPlayerHud = Instantiate(playerHudPrefab) as GameObject;
			JalririaExtensions.SetParentKeepingLocalScale(newPlayerHud.transform, transform);

			// X comes from chair i and Y is fixed at -70, so GameManager.Instance.Chairs needs at
			// least five entries.
			newPlayerHud.transform.localPosition = new Vector3(GameManager.Instance.Chairs[i].localPosition.x, -70);
			var newPlayerHudScript = newPlayerHud.GetComponent<PlayerHUD>();
			newPlayerHudScript.EnableInitiativeHighlight(false);
			newPlayerHudScript.UpdateInitiativeNumber(-1, true);
			playerHUDs.Add(newPlayerHudScript);
			// Starting each highlight slider at its main slider's value means no highlight gap
			// shows before the first update.
			newPlayerHudScript.healthHighlight.value = newPlayerHudScript.health.value;
			newPlayerHudScript.xpSliderHighlight.value = newPlayerHudScript.xpSlider.value;

			// An empty seat gives null, and that panel's level text is left as the prefab had it.
			var player = GameManager.Instance.players.ContainsKey(i) ? GameManager.Instance.players[i] : null;

			if(player != null)
			{
				newPlayerHudScript.levelText.text = Language.GetWithParams("Character_Level_Short", "Interface", player.Level);
			}
			NGUITools.SetActive(newPlayerHudScript.xpSlider.gameObject, false);
			NGUITools.SetActive(newPlayerHudScript.xpSliderHighlight.gameObject, false);
		}
		for (int i = 0; i < 7; i++) {
			var newMonsterHud = Instantiate(monsterHudPrefab) as GameObject;
			JalririaExtensions.SetParentKeepingLocalScale(newMonsterHud.transform, transform);
			// Stays hidden until InitSpeficicMonsterHUD or UpdateBattleHUDs activates it.
			newMonsterHud.gameObject.SetActive(false);
			monsterHUDs.Add(newMonsterHud.GetComponent<MonsterHUD>());
		}

		Character.HPChanged += UpdateHP;
		Character.MPChanged += UpdateMP;
		Character.XPChanged += UpdateXPBar;
		Character.LevelChanged += UpdateLevel;
		Character.ConditionsChanged += UpdateConditions;
		Character.DeathStateChanged += UpdateSpecificPlayerIndicators;

		GameManager.PartyChanged += UpdateHUD;
		DrawBackground.BackgroundChanged += UpdateHUD;

		HideEnergyCostIndicators();
		UpdateHUD();
	}

	void OnEnable() {
		UpdateHUD();
	}

	public void UpdateEnergyCostIndicator(PlayerCharacter player, int manaCost){
		// Uses player.Position as a direct index with no range check.
		playerHUDs[player.Position].UpdateEnergyUsageIndicator(player, manaCost);
	}

	public void HideEnergyCostIndicators(){
		foreach(PlayerHUD hud in playerHUDs){
			hud.EnableHighlights(false);
		}
	}

	public void UpdatePlayerIndicators()
	{
		var players = GameManager.Instance.players;
		foreach(var player in players	)
		{
			UpdateSpecificPlayerIndicators(player.Value);
		}
	}

	public void UpdateSpecificPlayerIndicators(Character player)
	{
		// Monsters get no death or level-up indicator here. Positions outside the player panel
		// list are ignored.
		if(player is MonsterCharacter)
		{
			return;
		}
		
		var position = player.Position;
		if(position < 0 || position >= playerHUDs.Count)
		{
			return;
		}
		var playerHud = playerHUDs[position];

		if(playerHud == null)
		{
			return;
		}

		// Only one indicator changes per call. If the panel's dead state differs from the
		// character's, just the dead animation is toggled. Example: a revived player has the dead
		// animation switched off, and the level-up indicator waits for the next call.
		if(playerHud.dead.activeSelf != player.isDead)
		{
			playerHud.EnableDeadAnimation(player.isDead);
		}
		else
		{
			// Shown only outside battle and cutscenes, above level 1, with unspent skill points
			// and at least one skill not yet at max level.
			var showLevelUpIndicator = !MasterManager.Instance.IsInBattleMode && !GameManager.Instance.IsInCutScene  && (player.Level) > 1 && (player.availableSkillPoints > 0 && player.skills.Find((X) => { return !X.IsMaxLevel; }) != null); ;
			playerHud.EnableLevelUpAnimation(showLevelUpIndicator);
		}
		
	}

	void DisablePlayerDeadAnimations()
	{
		foreach(var playerHud in playerHUDs)
		{
			playerHud.EnableDeadAnimation(false);
		}
	}

	public void PunchPlayerHud()
	{
		foreach(var playerHud in playerHUDs)
		{
			playerHud.transform.localScale = Vector3.one;
			// Scale is reset first so repeated punches do not compound. Each punch is 0.2 of unit
			// scale over 0.6 seconds.
			iTween.PunchScale(playerHud.gameObject, playerHud.transform.localScale * 0.2f, 0.6f);
		}
	}

	public void SetDepth(int depth){
		_panel.depth = depth;
	}

	/// <summary>
	/// Matches the string parameter of DrawBackground.BackgroundChanged. The background name is
	/// ignored.
	/// </summary>
	void UpdateHUD(string newBg){
		UpdateHUD();
	}

	public bool IsHudActive(Character character){
		if(character is PlayerCharacter){
			// Only the upper bound is checked, so a negative Position would throw.
			if(playerHUDs == null || playerHUDs.Count <= character.Position){
				return false;
			}
			return playerHUDs[character.Position].gameObject.activeSelf;
		}else{
			if(monsterHUDs == null || monsterHUDs.Count <= character.Position){
				return false;
			}
			return monsterHUDs[character.Position].gameObject.activeSelf;
		}
	}

	public void UpdateHUD(){
		if(_panel == null){
			return;
		}

		// Battle mode renumbers the panels from initiative. Otherwise monster panels, initiative
		// markers and the terrain panel are hidden. Player panels are refreshed in both cases.
		if(MasterManager.Instance.IsInBattleMode) {
			_panel.depth = _battleDepth;
			UpdateBattleHUDs();
		} else {
			_panel.depth = _baseDepth;
			HideMonsterHUDs();
			HidePlayerInitiatives();
			HideBattleHUD();
		}

		UpdatePlayerHuds();
	}

	/// <summary>
	/// Summons never get a panel. A player panel is returned only when a player occupies that seat,
	/// and a monster panel only when MonsterManager has a monster there. `as T` yields null when
	/// the panel is not a T, such as asking for a PlayerHUD for a monster.
	/// </summary>
	T GetHUD<T>(Character character) where T: CharacterHUD {
		if(character is PlayerSummon){
			return null;
		} else if(character is PlayerCharacter) {
			if(!GameManager.Instance.players.ContainsKey(character.Position)) {
				return null;
			}

			return playerHUDs[character.Position] as T;
		} else {
			if(GameManager.Instance.monsterManager.GetMonster(character.Position) == null) {
				return null;
			}

			return monsterHUDs[character.Position] as T;
		}
	}

	void UpdateHP(Character character) {

		var hud = GetHUD<CharacterHUD>(character);
		if(hud != null) {
			hud.UpdateHealth(character);
		}
	}

	void UpdateMP(Character character) {
		// Monster panels have no MP bar.
		if(character is MonsterCharacter) {
			return;
		}
		var hud = GetHUD<PlayerHUD>(character);
		if(hud != null) {
			hud.UpdateMP(character);
		}
	}

	void UpdateConditions(Character character) {
		CharacterHUD hud = GetHUD<CharacterHUD>(character);

		if(hud != null) {
			// Clearing first makes conditions that were removed disappear instead of staying
			// beside the new set.
			hud.ClearConditions();
			hud.SetConditions(character.conditions);
		}
	}

	public static void UpdatePlayerHudVisibility()
	{
		// Finds the HUD through ScreenHelper by the name "Panel-HUD", so that screen must be
		// registered under that name.
		HUD hud = ScreenHelper.Instance.GetScreen<HUD>("Panel-HUD");
		hud.UpdatePlayerHuds();
	}
	
	void UpdatePlayerHuds()
	{
		

		for(int i = 0; i < playerHUDs.Count; i++)
		{
			// The panel is hidden when the seat is empty or its player is feared. UpdateBattleHUDs
			// also hides feared players.
			bool visible = GameManager.Instance.players.ContainsKey(i) && !GameManager.Instance.players[i].isFeared;

			playerHUDs[i].gameObject.SetActive(visible);
			if (!visible)
				continue;
			var player = GameManager.Instance.players[i] as PlayerCharacter;
			
			UpdateHP(player);
			UpdateMP(player);
			UpdateXPBar(player);
			UpdateConditions(player);
			UpdateLevel(player);
		}

		// Runs after visibility is set, so dead and level-up indicators apply to the final set of
		// panels.
		UpdatePlayerIndicators();
	}

	public void UpdateXPBar(Character character) {
		PlayerHUD hud = GetHUD<PlayerHUD>(character);

		if(hud != null) {
			hud.UpdateXP(character);
		}
	}

	void UpdateLevel(Character player) {
		PlayerHUD hud = GetHUD<PlayerHUD>(player);

		if(hud != null) {
			hud.levelText.text = Language.GetWithParams("Character_Level_Short", "Interface", player.Level);
		}
	}

	public void ClearXPBars() {
		for(int i = 0; i < playerHUDs.Count; i++) {
			playerHUDs[i].ClearXPBar();
		}
	}

	void OnDisable() {
		ClearXPBars();
	}

	public IEnumerator InitHUDs() {
		// Walks initiative order from last to first, revealing one monster panel every 0.2
		// seconds. Player entries still take their 0.2-second wait. Must be run as a coroutine.
		foreach(Character c in BattleManager.Instance.Initiative.Characters.AsEnumerable().Reverse()) {
			if(!c.isPlayer) {
				InitSpeficicMonsterHUD(c);
			}

			yield return new WaitForSeconds(0.2f);
		}

		// wait for the HUDs to fade in
		yield return new WaitForSeconds(0.75f);
	}

	public void InitSpeficicMonsterHUD(Character c){
		if(c == null){
			return;
		}

		var monsterHUD = monsterHUDs[c.Position];

		MonsterManager monsterManager = GameManager.Instance.monsterManager;
		if(c != null) {
			var monsterSize = monsterManager.GetMonsterSize(c.Position);
			var pos = monsterManager.GetMonsterPos(c.Position, false, true);
			// Places the panel above the monster by its height plus 10 plus its HudOffset, then
			// clamps by row. Example: a monster at y 60 with height 50 and offset 0 gives 120,
			// which a back row keeps in [120,140] and a front row clamps to 100. The cast assumes
			// c is a MonsterCharacter.
			pos.y += (monsterSize.y + 10  + (c as MonsterCharacter).HudOffset);

			float yMax = monsterManager.IsInFrontRow(c.Position) ? _monsterHudMaxYFrontrow : _monsterHudMaxYBackrow;
			float yMin = monsterManager.IsInFrontRow(c.Position) ? 0 : _monsterHudMinYBackRow;

			pos.y = Mathf.Clamp(pos.y, yMin, yMax);

			monsterHUD.transform.localPosition = pos;
			monsterHUD.gameObject.SetActive(true);
			monsterHUD.EnableInitiativeHighlight(false);
			if (c.Immortal)
			{
				monsterHUD.health.foregroundWidget.gameObject.GetComponent<UISprite>().spriteName = "tabletop_playerinfo_hpbar_immortal";
			}
			else
			{
				monsterHUD.health.foregroundWidget.gameObject.GetComponent<UISprite>().spriteName = "tabletop_playerinfo_hpbar";
			}
		} else {
			Debug.LogError("Monster was null! Not initializing hud.");
		}

		// Each call renumbers every panel, so InitMonsterHUDs triggers this once per slot plus
		// once more at its end.
		UpdateBattleHUDs();
	}

	public void InitMonsterHUDs() {
		MonsterManager monsterManager = GameManager.Instance.monsterManager;
		for(int i = 0; i < monsterHUDs.Count; i++) {
			// Empty slots return null from GetMonster, and InitSpeficicMonsterHUD skips them.
			InitSpeficicMonsterHUD(monsterManager.GetMonster(i));
		}

		UpdateBattleHUDs();
	}

	/// <summary>
	/// Shows and numbers living, unfeared characters in initiative order, and marks the panel of
	/// activeCharacter. Dead players lose their initiative highlight and conditions. Feared
	/// players' panels are hidden. Panels not collected into hudsInUse, such as dead monsters', are
	/// hidden at the end.
	/// </summary>
	public void UpdateBattleHUDs(Character activeCharacter = null) {
		if(BattleManager.Instance.Initiative.Characters == null) {
			return;
		}

		var hudsInUse = new List<CharacterHUD>();
		int i = 0;
		// list is loose enough to account for dead monsters; they just won't get a number.
		foreach(Character character in BattleManager.Instance.Initiative.Characters) {
			if(character == null) {
				continue;
			}

			if(character.isDead) {
				if(character.isPlayer) {
					var hud = playerHUDs[character.Position];
					NGUITools.SetActive(hud.initiativeHighlight.gameObject, false);

					hud.ClearConditions();
				}
				continue;
			} else if(character.isFeared) {
				if(character.isPlayer) {
					var hud = playerHUDs[character.Position];
					hud.gameObject.SetActive(false);
				}
				continue;
			}


			// compute initiative
			CharacterHUD hud2 = character.isPlayer ? playerHUDs[character.Position] : monsterHUDs[character.Position];

			// make sure it's visible
			if(!hud2.gameObject.activeSelf) {
				hud2.gameObject.SetActive(true);
			}
			hudsInUse.Add(hud2);

			// Only shown characters advance the counter, so numbers have no gaps. Example: order
			// [player A, dead monster, monster B] numbers A as 1 and B as 2.
			i++;
			hud2.UpdateInitiativeNumber(i, character.isPlayer, character == activeCharacter);

			if(!character.isPlayer) {
				// Bar width depends on enemy size. The panel is shifted 6 to the right of the
				// monster's position.
				int barWidth = healthBarWidths[(int) character.enemySize];
				int xPadding = 6;

				hud2.transform.SetLocalX(GameManager.Instance.monsterManager.GetMonsterPos(character.Position, false, true).x + xPadding);
				hud2.background.width = barWidth;
				// The turn highlight is 14 wider than the bar and sits 14 left of the initiative
				// label.
				hud2.turnHighlight.width = barWidth + 14;
				hud2.turnHighlight.transform.SetLocalX(hud2.initiative.gameObject.transform.localPosition.x + -14);

				// Both bar foregrounds start half the bar width left of the panel origin, for
				// example at -50 for a width of 100.
				hud2.health.foregroundWidget.transform.SetLocalX(-0.5f * barWidth);
				hud2.healthHighlight.foregroundWidget.transform.SetLocalX(-0.5f * barWidth);

				hud2.UpdateHealth(character, barWidth);
				if (character.Immortal)
				{
					hud2.health.foregroundWidget.gameObject.GetComponent<UISprite>().spriteName = "tabletop_playerinfo_hpbar_immortal";
				}
				else
				{
					hud2.health.foregroundWidget.gameObject.GetComponent<UISprite>().spriteName = "tabletop_playerinfo_hpbar";
				}
			} else {
				hud2.UpdateHealth(character);
				(hud2 as PlayerHUD).UpdateMP(character);
			}

			hud2.SetConditions(character.conditions);
		}

		// Hides monster panels and clears player initiative markers that were not used in this
		// pass.
		HideMonsterHUDs(hudsInUse);
		HidePlayerInitiatives(hudsInUse);
	}

	public void HideBattleHUD() {
		HideMonsterHUDs();
		HidePlayerInitiatives();

		terrainEffectHud.ClearAndHide();
	}

	public void HideMonsterHUDs() {
		HideMonsterHUDs(null);
	}

	/// <summary>
	/// A null list hides every monster panel. Each hidden panel is also moved to world position (0,
	/// 900, 0).
	/// </summary>
	void HideMonsterHUDs(List<CharacterHUD> hudsInUse) {
		monsterHUDs.ForEach((X) => {
			bool dontHide = hudsInUse != null && hudsInUse.Contains(X);
			if(!dontHide) {
				NGUITools.SetActive(X.gameObject, false);
				X.transform.position = new Vector3(0, 900, 0);
			}
		});
	}

	public void HidePlayerInitiatives() {
		HidePlayerInitiatives(null);
	}

	void HidePlayerInitiatives(List<CharacterHUD> hudsInUse) {
		foreach(PlayerHUD hud in playerHUDs) {
			// Player panels stay visible here and only lose their initiative highlight and number,
			// which is reset to -1.
			if( hudsInUse == null || !hudsInUse.Contains(hud) ) {
				hud.EnableInitiativeHighlight(false);
				hud.UpdateInitiativeNumber(-1, true);
			}
		}
	}

	/// <summary>
	/// The position is used as a direct index, with no range check.
	/// </summary>
	public void PlayInitiative(int position, bool isPlayer) {
		if(isPlayer) {
			PlayerHUD hud = playerHUDs[position];
			hud.EnableInitiativeHighlight(true);
		} else {
			CharacterHUD hud = monsterHUDs[position];
			hud.EnableInitiativeHighlight(true);
		}
	}

	void ShowTerrainEffectHud(){
		terrainEffectHud.ToggleDescriptionContainer();
	}

	/// <summary>
	/// Player panels also have their number reset. Monster panels keep their number and only lose
	/// the highlight.
	/// </summary>
	public void HideInitiative(int position, bool isPlayer) {
		if(isPlayer) {
			CharacterHUD hud = playerHUDs[position];
			hud.EnableInitiativeHighlight(false);
			hud.UpdateInitiativeNumber(-1, true);
		} else {
			MonsterHUD hud = monsterHUDs[position];
			hud.EnableInitiativeHighlight(false);
		}
	}

	public List<JalririaSimpleButton> PlayerButtons{
		get{
			// Builds a new list on each read, with one button taken from each player panel's
			// background.
			return playerHUDs.ConvertAll<JalririaSimpleButton>(x => x.background.GetComponent<JalririaSimpleButton>());
		}
	}

	public void ClearConditions() {
		foreach(PlayerHUD hud in playerHUDs) {
			hud.ClearConditions();
		}
	}

	public void ActivateColliders(bool active) {
		for(int i = 0; i < playerHUDs.Count; i++) {
			// Assumes every player panel background has a collider.
			playerHUDs[i].background.collider.enabled = active;
		}
	}

	/// <summary>
	/// Picks the monster or player panel list by isPlayer, then indexes it by Position.
	/// </summary>
	public Vector3 GetIconPosition(Character character, Condition.ConditionType type) {
		if(!character.isPlayer) {
			return monsterHUDs[character.Position].GetConditionPosition(type);
		} else {
			return playerHUDs[character.Position].GetConditionPosition(type);
		}
	}

	public GameObject GetIconGameObject(Character character, Condition.ConditionType type) {
		if(!character.isPlayer) {
			return monsterHUDs[character.Position].GetConditionHudRef(type);
		} else {
			return playerHUDs[character.Position].GetConditionHudRef(type);
		}
	}
}
