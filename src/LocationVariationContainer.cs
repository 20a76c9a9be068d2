/*
 * Activates at most one child: with allowVariations, half the time a random child is chosen;
 * otherwise v stays -1 and all children are hidden.
 */
using UnityEngine;

public class LocationVariationContainer : MonoBehaviour
{
    public void ShowRandomVariation(bool allowVariations)
    {
        if (transform.childCount > 0)
        {
            int v = -1;
            if (allowVariations && Random.value <= 0.5f)
                v = UnityEngine.Random.Range(0, transform.childCount);
            for (int i = 0; i < transform.childCount; ++i)
            {
                transform.GetChild(i).gameObject.SetActive(i == v);
            }

        }
    }
}
