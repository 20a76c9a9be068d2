using UnityEngine;

public class PositionRatioBased : MonoBehaviour
{
    public Vector3 position;
    public Vector3 position_5_4;
    public Vector3 position_16_9;
    public bool deactivateAfterRepositioning;

	void Start()
	{
		Reposition();
		Deactivate();
	}
	void Update()
	{
		Reposition();	
	}
	
	void Deactivate()
	{
		if(deactivateAfterRepositioning)
		{
			this.gameObject.SetActive(false);
		}
	}
	
	void Reposition()
	{
		float minRatio_5_4 = 1.25f;
		float minRatio_16_9 = 16f/9f;
		float maxRatio = minRatio_16_9;
		
		float aspectRatio = Mathf.Clamp((float)Screen.width / (float)Screen.height, 0, maxRatio);
		
		if (aspectRatio >= minRatio_5_4 * 0.95f)
		{
			// The ratio is capped at 16:9, so t reaches 0 on widescreen displays and
			// position_16_9 is fully reached. At 1.25, t is 1.
			transform.localPosition = Vector3.Lerp(position_16_9, position_5_4, (minRatio_16_9-aspectRatio)/(minRatio_16_9-minRatio_5_4));
		}
		else
		{
			transform.localPosition = position;
		}
	}
}
