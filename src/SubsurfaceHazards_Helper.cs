/*
 * Holds the table and chairs to move, and on Awake records each one's current local position as
 * its StartPosition.
 */
using UnityEngine;

public class SubsurfaceHazards_Helper : MonoBehaviour
{
	public SubsurfaceHazards_HelperData TableHelper;

	public SubsurfaceHazards_HelperData[] ChairHelpers;

	private void Awake()
	{
		TableHelper.StartPosition = TableHelper.LocalPosition;
		SubsurfaceHazards_HelperData[] chairHelpers = ChairHelpers;
		foreach (SubsurfaceHazards_HelperData subsurfaceHazards_HelperData in chairHelpers)
		{
			subsurfaceHazards_HelperData.StartPosition = subsurfaceHazards_HelperData.LocalPosition;
		}
	}
}
