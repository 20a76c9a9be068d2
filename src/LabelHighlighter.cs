/*
 * Recolors every UILabel under a GameObject, inactive ones included, to one fixed highlight color,
 * and later puts back the colors saved before highlighting. The saved colors live in one static
 * dictionary keyed by label and shared by all calls, so restoring works for any object that was
 * highlighted earlier.
 */
using UnityEngine;
using System.Collections.Generic;

public class LabelHighlighter : MonoBehaviour
{
    static Dictionary<UILabel, Color> dict = new Dictionary<UILabel, Color>();

    public static void SetHighlightState(GameObject go, bool highlight, bool includeChildren = false)
    {
        if (highlight)
        {
			List<Color> colors = new List<Color>();
			List<UILabel> labels = new List<UILabel>(go.transform.GetComponentsInChildren<UILabel>(true));
            labels.ForEach(X => colors.Add(X.color));
            for (int i = 0; i < labels.Count; i++)
            {
                // Only the first color seen for a label is stored, so highlighting the same object
                // twice keeps the true original and not the highlight color.
                if (!dict.ContainsKey(labels[i]))
                {
                    dict.Add(labels[i], colors[i]);
                }
            }
			labels.ForEach(X => X.color = new Color(27f / 255f, 144f / 255f, 1f));
        }
        else
        {
			var labels = new List<UILabel>(go.transform.GetComponentsInChildren<UILabel>(true));
            for (int i = 0; i < labels.Count; i++)
            {
                // Labels with no stored color, such as ones added after highlighting, keep
                // whatever color they have.
                if (dict.ContainsKey(labels[i]))
                {
                    labels[i].color = dict[labels[i]];
                }
            }
            labels.Clear();
        }
    }
}
