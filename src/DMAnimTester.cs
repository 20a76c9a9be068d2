/*
 * A test component that, once started, switches DungeonMasterAnimationController to a new mood
 * every three seconds and logs each mood name.
 */
using System.Collections;
using UnityEngine;

public class DMAnimTester : MonoBehaviour
{
	private void Start()
	{
		((MonoBehaviour)this).StartCoroutine(Test());
	}

	private IEnumerator Test()
	{
		int i = 0;
		int max = System.Enum.GetValues(typeof(DungeonMasterAnimationController.DmMood)).Length - 1;
		while (true)
		{
			yield return (object)new WaitForSeconds(3f);
			DungeonMasterAnimationController.DmMood mood = (DungeonMasterAnimationController.DmMood)i;
			Debug.Log((object)("Playing animation: " + mood));
			DungeonMasterAnimationController.Instance.ChangeMood(mood);
			int num = i + 1;
			i = num;
			// Mathf.Repeat wraps the incremented index into the range 0 to max minus one, so with
			// max 4 the index runs 0, 1, 2, 3, then 0 again.
			i = (int)Mathf.Repeat((float)num, (float)max);
		}
	}
}
