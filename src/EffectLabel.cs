/*
 * Floating text that drifts by its velocity each frame and fades out over the last second of
 * Lifetime. It destroys itself when Lifetime ends.
 */
using UnityEngine;

public class EffectLabel : MonoBehaviour
{
	#region Public Variables
	public float Lifetime = 1.5f;
	#endregion
	
	#region Private Variables
	public Vector3 velocity;
	
	private UILabel label;
	#endregion
	
	#region Monobehavior Functions
	void Start()
	{
		label = GetComponent<UILabel>();
		label.depth = 105;
		
		// Lifetime is read here, so it must be set before Start. The delay makes the one-second
		// fade end at destruction; Lifetime 1.5 fades from 0.5s to 1.5s.
		iTween.ValueTo(gameObject, iTween.Hash("from", 1, "to", 0, "time", 1f, "easetype", iTween.EaseType.easeInExpo, "onupdate", "TweenAlpha", "delay", Lifetime - 1f));
		Invoke("DestroyAfter", Lifetime);
	}
	
	void TweenAlpha(float value)
	{
		Color col = label.color;
		col.a = value;
		label.color = col;
	}
	
	
	void Update()
	{
		transform.Translate(velocity * 0.6f * Time.deltaTime, Space.World);
	}
	
	void DestroyAfter()
	{
		Destroy(gameObject);
	}
	#endregion
}
