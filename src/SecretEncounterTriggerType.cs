/// <summary>
/// What starts a secret encounter.
/// </summary>
public enum SecretEncounterTriggerType
{
	TriggerFromRoll20,
	ItemInInventory,
	UseConsumables,
	HasRandomBGElement
}
