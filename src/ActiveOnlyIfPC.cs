using UnityEngine;

public class ActiveOnlyIfPC : MonoBehaviour
{
	public bool mobile;
	void Awake()
	{
		// The object stays active exactly when mobile is not ticked.
		gameObject.SetActive(!mobile);
	}
}
