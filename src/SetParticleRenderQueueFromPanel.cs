/*
 * Declares serialized settings for particle render queues (an override, a source widget, child
 * search and an offset) plus fields for cached particle systems and a panel; it defines no
 * methods.
 */
using UnityEngine;
using System.Collections.Generic;

public class SetParticleRenderQueueFromPanel : MonoBehaviour {

    [SerializeField]
    int _overrideRenderQueue = -1;

	[SerializeField] UIWidget _copyDepthFromWidget;
	[SerializeField] bool _findSystemsInChildrenToo = true;
	[SerializeField] int offset = 0;
	List<ParticleSystem> pSystems;
	UIPanel panel;

}
