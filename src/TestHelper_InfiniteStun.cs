/*
 * Keeps the monster stunned. In any frame where it lacks a stun, the stun is added again and its
 * HP target is set to max.
 */
using UnityEngine;

public class TestHelper_InfiniteStun : MonoBehaviour
{
	[SerializeField] private MonsterCharacter _monster;
	[SerializeField] private Condition _stunCondition;
	
	private void Update()
	{
		if (!_monster.HasCondition(Condition.ConditionType.Stun))
		{
			_monster.AddCondition(_stunCondition, false, -1);
			_monster.hpTarget = _monster.maxHP;
		}
	}
}
