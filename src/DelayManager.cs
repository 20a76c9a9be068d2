/*
 * Holds the float timing values for combat and UI steps as serialized fields that can be edited in
 * the Unity Inspector, each exposed through a public read/write property. Awake publishes the
 * component through the static Instance property, so other code reads and changes one shared set
 * of values. No value is used within this class itself.
 */
using UnityEngine;

public class DelayManager : MonoBehaviour {

	/// <summary>
	/// Fields without initializers start at zero in code. Unity's serializer fills every field here
	/// from the scene or prefab, and those stored values replace any initializer when the component
	/// loads.
	/// </summary>
	[SerializeField]private float _savingThrowDelay;
	[SerializeField]private float _skillApplyEffectDelay;
	[SerializeField]private float _skillWaitBeforeCBDelay;
	[SerializeField]private float _conditionApplyDamageDelay;
	[SerializeField]private float _characterPassiveModifiersDelay;
	[SerializeField]private float _characterCriticalEffectDelay;
	[SerializeField]private float _characterConditionDelay;
	[SerializeField]private float _characterCounterDelay;
	[SerializeField]private float _characterCounterAttackDelay;
	[SerializeField]private float _playerNextTurnDelay;
	[SerializeField]private float _playerAttackConfusedDelay;
	[SerializeField]private float _playerAttackConfusedEffectDelay;
	[SerializeField]private float _monsterAttackDelay;
	[SerializeField]private float _characterPostActionDelay;
	[SerializeField]private float _characterPreActionDelay;
	/// <summary>
	/// Only the floater and location-name delays and the attack-step delays below have code
	/// defaults; the other fields are zero unless serialized.
	/// </summary>
	[SerializeField]private float _floaterDelay = .25f;
	/// <summary>
	/// The location-name default of 2 is eight times the 0.25 floater default, the longest timing
	/// given in code.
	/// </summary>
	[SerializeField]private float _locationNameDisplayDelay = 2f;
	[SerializeField]private float _characterEarlyCounterDelay = .5f;
	[SerializeField]private float _characterPassiveActivationDelay = .5f;
	[SerializeField]private float _characterWorseInitiativeDelay = .25f;
	/// <summary>
	/// This field lacks the Delay suffix its neighbours carry, but it is stored, serialized and
	/// exposed through its property in the same way.
	/// </summary>
	[SerializeField]private float _characterPrePassivesCriticalEffect = .25f;
	[SerializeField]private float _characterPreCriticalPassivesDelay = .1f;
	[SerializeField]private float _characterSuccesfulHitDelay = .25f;
	[SerializeField]private float _characterOnDealingDamageDelay = .1f;
	[SerializeField]private float _characterSkillDelay = .25f;

	/// <summary>
	/// Every property is a plain pass-through with a public setter and no validation, so zero or
	/// negative values are stored as given. A set during play changes only this live component, and
	/// every caller going through Instance sees the new value.
	/// </summary>
	public float FloaterDelay { set { _floaterDelay = value; } get { return _floaterDelay; } }
	public float SavingThrowDelay { set { _savingThrowDelay = value; } get { return _savingThrowDelay; } }
	public float SkillApplyEffectDelay { set { _skillApplyEffectDelay = value; } get { return _skillApplyEffectDelay; } }
	public float SkillWaitBeforeCBDelay { set { _skillWaitBeforeCBDelay = value; } get { return _skillWaitBeforeCBDelay; } }
	public float ConditionApplyDamageDelay { set { _conditionApplyDamageDelay = value; } get { return _conditionApplyDamageDelay; } }
	public float CharacterPassiveModifiersDelay { set { _characterPassiveModifiersDelay = value; } get { return _characterPassiveModifiersDelay; } }
	public float CharacterCriticalEffectDelay { set { _characterCriticalEffectDelay = value; } get { return _characterCriticalEffectDelay; } }
	public float CharacterConditionDelay { set { _characterConditionDelay = value; } get { return _characterConditionDelay; } }
	public float CharacterCounterDelay { set { _characterCounterDelay = value; } get { return _characterCounterDelay; } }
	public float CharacterCounterAttackDelay { set { _characterCounterAttackDelay = value; } get { return _characterCounterAttackDelay; } }
	public float PlayerNextTurnDelay { set { _playerNextTurnDelay = value; } get { return _playerNextTurnDelay; } }
	public float PlayerAttackConfusedDelay { set { _playerAttackConfusedDelay = value; } get { return _playerAttackConfusedDelay; } }
	public float PlayerAttackConfusedEffectDelay { set { _playerAttackConfusedEffectDelay = value; } get { return _playerAttackConfusedEffectDelay; } }
	public float MonsterAttackDelay { set { _monsterAttackDelay = value; } get { return _monsterAttackDelay; } }
	public float CharacterPostActionDelay { set { _characterPostActionDelay = value; } get { return _characterPostActionDelay; } }
	public float CharacterPreActionDelay { set { _characterPreActionDelay = value; } get { return _characterPreActionDelay; } }
	public float LocationNameDisplayDelay { set { _locationNameDisplayDelay = value; } get { return _locationNameDisplayDelay; } }
	public float CharacterEarlyCounterDelay { set { _characterEarlyCounterDelay = value; } get { return _characterEarlyCounterDelay; } }
	public float CharacterPassiveActivationDelay { set { _characterPassiveActivationDelay = value; } get { return _characterPassiveActivationDelay; } }
	public float CharacterWorseInitiativeDelay { set { _characterWorseInitiativeDelay = value; } get { return _characterWorseInitiativeDelay; } }
	public float CharacterPrePassivesCriticalEffect { set { _characterPrePassivesCriticalEffect = value; } get { return _characterPrePassivesCriticalEffect; } }
	public float CharacterPreCriticalPassivesDelay { set { _characterPreCriticalPassivesDelay = value; } get { return _characterPreCriticalPassivesDelay; } }
	public float CharacterSuccesfulHitDelay { set { _characterSuccesfulHitDelay = value; } get { return _characterSuccesfulHitDelay; } }
	public float CharacterOnDealingDamageDelay { set { _characterOnDealingDamageDelay = value; } get { return _characterOnDealingDamageDelay; } }
	public float CharacterSkillDelay { set { _characterSkillDelay = value; } get { return _characterSkillDelay; } }
	/// <summary>
	/// Only Awake assigns this, so it stays null until this component's Awake has run. Another
	/// component's Awake may run first and read null, depending on script execution order.
	/// </summary>
	public static DelayManager Instance { get; private set; }

	/// <summary>
	/// The assignment does not check for an existing instance. If two DelayManager components
	/// exist, the one whose Awake runs last becomes Instance.
	/// </summary>
	void Awake() {
		Instance = this;
	}
}
