/*
 * Static extension helpers used across the game. They pick random list items, shuffle lists and
 * walk or clear transform hierarchies. They run timed coroutines for real-time waits, jump arcs
 * and delayed actions. They clamp widgets inside the screen, bind event parameters, find
 * interfaces on objects and format elapsed time. Each helper stands alone except the private
 * overloads and Randomize, which GetRandomItems uses.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class JalririaExtensions
{
	/// <summary>
	/// Returns -1 for an empty list, otherwise an index from 0 to Count - 1.
	/// </summary>
	public static int GetRandomIndex<T>(this List<T> list)
	{
		if (list.Count == 0)
			return -1;

		return UnityEngine.Random.Range(0, list.Count);
	}

	/// <summary>
	/// An empty list gives default(T), which can't be told apart from a stored null or zero.
	/// </summary>
	public static T GetRandomItem<T>(this List<T> list)
	{
		if (list.Count > 0)
			return list[UnityEngine.Random.Range(0, list.Count)];
		return default(T);
	}
	

	/// <summary>
	/// A count above the list length is clamped: 5 items with count 8 give all 5 in shuffled order.
	/// A negative count makes GetRange throw.
	/// </summary>
	public static List<T> GetRandomItems<T>(this List<T> list, int count)
	{
		if (list.Count > 0)
			return Randomize(list).GetRange(0, Mathf.Min(count, (list.Count)));
		return new List<T>();
	}

	/// <summary>
	/// IndexOf returns the first equal element, so with duplicates the index is always that of the
	/// first copy.
	/// </summary>
	public static int FindRandomIndex<T>(this List<T> list, Predicate<T> match)
	{
		T item  = FindRandomItem(list, match);
		if (item != null)
			return list.IndexOf(item);
		return -1;
	}
	
	public static T FindRandomItem<T>(this List<T> list, Predicate<T> match)
	{
		List<T> filtered = list.FindAll(match);
		if (filtered.Count > 0)
			return filtered[UnityEngine.Random.Range(0, filtered.Count)];
		return default(T);
	}

 	public static List<T> Randomize<T>(this List<T> list)
	{ 
		// OrderBy works out one random key per element and returns a new list, so the source list
		// is left unchanged.
		return list.OrderBy(item => UnityEngine.Random.value).ToList();
	}

	public static bool TryGetChildOfType<T>(this Transform tr, out T child) where T : Component
	{
		// GetComponentInChildren also searches the transform's own object first.
		child = tr.GetComponentInChildren<T>();
		return child != null;
	}

	/// <summary>
	/// Sets the text on this object's label, if it has one, and on every label in its descendants.
	/// </summary>
	public static void SetLabelTextRecursive(this GameObject go, string text)
	{
		UILabel label = go.GetComponent<UILabel>();
		if (label != null)
		{
			label.text = text;
		}

		foreach (Transform child in go.transform)
		{
			child.gameObject.SetLabelTextRecursive(text);
		}
	}

	/// <summary>
	/// realtimeSinceStartup ignores Time.timeScale, so the wait still ends while the game is
	/// paused. One extra frame passes after the time is up.
	/// </summary>
	public static IEnumerator WaitForRealSeconds(float time)
	{
		float waitTill = Time.realtimeSinceStartup + time;
		while (Time.realtimeSinceStartup < waitTill)
		{
			yield return null;
		}
		
		yield return null;
	}

	/// <summary>
	/// Moves in two eased phases: start to peak with ease-out-cubic, then peak to end with
	/// ease-in-circ. x moves linearly and y follows the ease, called as (start, distance, elapsed,
	/// duration). z is left at 0 during motion because pos starts at zero.
	/// </summary>
	public static IEnumerator JumpToPosition(this GameObject go, Vector3 startPos, Vector3 peakPos, Vector3 endPos, float jumpTime, float fallTime)
	{
		go.transform.localPosition = startPos;
		
		float time = 0;
		float duration = jumpTime;
		Interpolate.Function ease = Interpolate.Ease(Interpolate.EaseType.EaseOutCubic);
		
		while(time < duration)
		{
			time += Time.deltaTime;
			Vector3 pos = Vector3.zero;
			float t = time / duration;
			
			pos.x = Mathf.Lerp(startPos.x, peakPos.x, t);
			pos.y = ease(startPos.y, peakPos.y - startPos.y, time, duration);

			go.transform.localPosition = pos;
			yield return null;	
		}
		
		time = 0;
		duration = fallTime;
		ease = Interpolate.Ease(Interpolate.EaseType.EaseInCirc);
		
		while(time < duration)
		{
			time += Time.deltaTime;
			Vector3 pos = Vector3.zero;
			float t = time / duration;
			
			pos.x = Mathf.Lerp(peakPos.x, endPos.x, t);
			pos.y = ease(peakPos.y, endPos.y - peakPos.y, time, duration);
			
			go.transform.localPosition = pos;
			yield return null;	
		}
		
		// The last frame's time can go past duration, so the exact end position, including its z,
		// is set at the end.
		go.transform.localPosition = endPos;	
	}

	/// <summary>
	/// Clones the prefab, reparents it with its local scale kept, places it at localPos (zero by
	/// default) and returns the requested component.
	/// </summary>
	public static T Instantiate<T>(this GameObject go, Transform parent, Vector3 localPos = default(Vector3)) where T: UnityEngine.Component
	{
		T instantiate = (UnityEngine.GameObject.Instantiate(go) as GameObject).GetComponent<T>();
		instantiate.transform.SetParentKeepingLocalScale(parent);
		instantiate.transform.localPosition = localPos;
		return instantiate;
	}

	/// <summary>
	/// Builds the names from this object up to the root, child first; for example "Button/Panel/UI
	/// Root".
	/// </summary>
	public static string PrintableHierarchy( this Transform transform )
	{
		string s = transform.name;
		for( Transform t = transform.parent; t != null; t = t.parent )
		{
			s += "/" + t.name;
		}
		return s;
	}


	/// <summary>
	/// A new key is added with the given value. An existing one is added to: {a:2} with (a, 3)
	/// gives {a:5}.
	/// </summary>
	public static void AddOrIncrement<T>( this Dictionary<T,int> dict, T key, int value )
	{
		if(dict.ContainsKey(key))
			dict[key] += value;
		else dict.Add(key, value);
	}

	public static void DestroyAllChildren( this MonoBehaviour go )
	{
		DestroyAllChildren( go.transform, true );
	}

	public static void DestroyAllChildren( this Transform tf )
	{
		DestroyAllChildren( tf, true );
	}

	/// <summary>
	/// Destroys all children. Second parameter does absolutely nothing.
	/// </summary>
	private static void DestroyAllChildren( Transform transform, bool dummy )
	{
		// Destroy is deferred to the end of the frame. DetachChildren then clears the children at
		// once, so childCount is zero right after this call.
		for (int i = transform.childCount-1; i >= 0; --i)
		{
			GameObject.Destroy(transform.GetChild(i).gameObject);
		}
		transform.DetachChildren();
	}

	/// <summary>
	/// Assigning parent keeps the world transform, which changes localScale under a scaled parent.
	/// The saved scale is put back afterwards.
	/// </summary>
	public static void SetParentKeepingLocalScale(this Transform tf, Transform newParent)
	{
		Vector3 scale = tf.localScale;
		tf.parent = newParent;
		tf.localScale = scale;
	}

	public static Coroutine DelayedAction( this MonoBehaviour mb, Action action, float delayInSec = 0f )
	{
		return mb.StartCoroutine(DelayedAction(action, delayInSec));
	}

	/// <summary>
	/// The action runs in the finally block once the WaitForSeconds has finished.
	/// </summary>
	private static IEnumerator DelayedAction(Action action, float delayInSec)
	{
		try
		{
			yield return new WaitForSeconds(delayInSec);
		}
		finally
		{
			action.Invoke();
		}
	}

	/// <summary>
	/// localPosition is a struct copy, so it is changed and then assigned back; the same holds for
	/// SetLocalY.
	/// </summary>
	public static void SetLocalX(this Transform tf, float x)
	{
		Vector3 v = tf.localPosition;
		v.x = x;
		tf.localPosition = v;
	}

	public static void SetLocalY(this Transform tf, float y)
	{
		Vector3 v = tf.localPosition;
		v.y = y;
		tf.localPosition = v;
	}

	/// <summary>
	/// The Vector3 overloads drop z and compare only x and y.
	/// </summary>
	public static bool AxisCompareTo( this Vector2 lhs, Vector3 rhs, float lazyness )
	{
		return AxisCompareTo(lhs, new Vector2(rhs.x, rhs.y), lazyness);
	}

	public static bool AxisCompareTo( this Vector3 lhs, Vector2 rhs, float lazyness)
	{
		return AxisCompareTo(new Vector2(lhs.x, lhs.y), rhs, lazyness);
	}

	/// <summary>
	/// Returns true when the angle between the two vectors is under 40 degrees.
	/// </summary>
	public static bool AxisCompareTo( this Vector2 lhs, Vector2 rhs, float lazyness)
	{
        return Vector2.Angle(lhs, rhs) < 40.0f;
    }

    public static void SetPositionAndClampToScreen( this UIWidget widget, Vector3 position, bool isLocal, bool isPixelPerfect = true, int padding = 0 )
	{
		Transform widgetTransform = widget.transform;

		// Move to starting position
		if ( isLocal )
			widgetTransform.localPosition = position;
		else
			widgetTransform.position = position;;

		// The screen bounds come from the panel on the first UIRoot. The top bound is the status
		// bar background's lower edge while the status bar is active.
		UIPanel rootPanel = UIRoot.list[0].GetComponent<UIPanel>();
		var statusBar = ScreenHelper.Instance.GetScreen<StatusBar>("Panel-StatusBar");
		// Reposition
		Vector3 pos = widgetTransform.position;

		float left = widget.worldCorners[0].x;
		float bottom = widget.worldCorners[0].y;
		float right = widget.worldCorners[2].x;
		float top = widget.worldCorners[2].y;
		
		float screenLeft = rootPanel.worldCorners[0].x;
		float screenBottom = rootPanel.worldCorners[0].y;
		float screenRight = rootPanel.worldCorners[2].x;
        float screenTop = statusBar.gameObject.activeInHierarchy ?
                        statusBar.background.worldCorners[0].y : rootPanel.worldCorners[2].y;

        Vector3 additionalPosition = Vector3.zero;
        // If the widget sticks out on the right it is shifted left by the overlap; for example
        // right 1.2 against screenRight 1.0 moves it by 0.2. The left edge is checked only when
        // the right edge fits, and the vertical checks work the same way.
        if (right > screenRight)
        {
            pos.x -= (right - screenRight);
            additionalPosition.x = -padding;
        }
        else if (left < screenLeft)
        {
            pos.x += (screenLeft - left);
            additionalPosition.x = padding;
        }

        if (top > screenTop)
        {
            pos.y -= (top - screenTop);
            additionalPosition.y = -padding;
        }
        else if (bottom < screenBottom)
        {
            pos.y += (screenBottom - bottom);
            additionalPosition.y = padding;
        }

        // The overlap is fixed in world space, then the padding is added in local units, pushing
        // the widget further inward.
        widgetTransform.position = pos;
        widgetTransform.localPosition += additionalPosition;

        //Round to PixelPerfect
        if( isPixelPerfect )
        {
            Vector3 localPos = widgetTransform.localPosition;
            localPos.x = Mathf.RoundToInt(localPos.x);
            localPos.y = Mathf.RoundToInt(localPos.y);
            widgetTransform.localPosition = localPos;
        }
    }

	/// <summary>
	/// Points every parameter at valueHolder, then picks a field by expected type. Types other than
	/// int, float, string and bool keep their old field name.
	/// </summary>
	public static void SetParams( this EventDelegate del, UnityEngine.Object valueHolder )
	{
		if(del.parameters != null)
		{
            for (int i = 0; i < del.parameters.Length; i++)
            {
                Type t = del.parameters[i].expectedType;

                del.parameters[i].obj = valueHolder;
                if (t == typeof(int))
                    del.parameters[i].field = "intParamValue";
                if (t == typeof(float))
                    del.parameters[i].field = "floatParamValue";
                if (t == typeof(string))
                   del.parameters[i].field = "stringParamValue";
                if (t == typeof(bool))
                    del.parameters[i].field = "boolParamValue";
            }
        }
	}

    /// <summary>
    /// Throws when T is not an interface. Otherwise returns the first MonoBehaviour on the object
    /// that implements T, or null.
    /// </summary>
    public static T GetInterface<T>(this GameObject mb) where T : class
    {
        if (!typeof(T).IsInterface)
            throw new ArgumentException("The type '" + typeof(T).ToString() + "' is not an interface!");
        
        foreach (MonoBehaviour comp in mb.GetComponents<MonoBehaviour>())
        {
            if (comp is T)
                return comp as T;
        }
        return (T)(object)null;     
    }
	public static T GetInterface<T>(this MonoBehaviour mb) where T : class
    {
        if (!typeof(T).IsInterface)
            throw new ArgumentException("The type '" + typeof(T).ToString() + "' is not an interface!");
        
        foreach (MonoBehaviour comp in mb.GetComponents<MonoBehaviour>())
        {
            if (comp is T)
                return comp as T;
        }
        return (T)(object)null;     
    }

	/// <summary>
	/// A future time or one 31 or more days ago gives "Unknown". Within the same day: under 60 s
	/// gives "just now", under 120 s "a minute ago", and 150 s gives "2 minutes ago". A one-day gap
	/// gives "yesterday", 2 to 13 days "N days ago", and 20 days gives ceil(20/7) = "3 weeks ago".
	/// </summary>
	public static string GetHowLongAgo(this DateTime d)
	{
	    var ts = DateTime.Now.Subtract(d);
	    var delta = (int)ts.TotalDays;
	    var delta2 = (int)ts.TotalSeconds;
	 
	    if ((delta < 0) || (delta >= 31))
	    {
	        return "Unknown";
	    }
	 
	    if (delta == 0)
	    {
	        if (delta2 < 60)
	        {
	            return "just now";
	        }
	        if (delta2 < 120)
	        {
	            return "a minute ago";
	        }
	        if (delta2 < 3600)
	        {
	            return String.Format("{0} minutes ago", Math.Floor(delta2/60.0));
	        }
	        if (delta2 < 7200)
	        {
	            return "an hour ago";
	        }
	        if (delta2 < 86400)
	        {
	            return String.Format("{0} hours ago", Math.Floor(delta2 / 3600.0));
	        }
	    }
	    if (delta == 1)
	    {
	        return "yesterday";
	    }
	    if (delta < 14)
	    {
	        return String.Format("{0} days ago", delta);
	    }
	    if (delta < 60)
	    {
	        return String.Format("{0} weeks ago", Math.Ceiling(delta/7.0));
	    }
	    return String.Format("{0} months ago", Math.Ceiling(delta/30.0));
	}

	/// <summary>
	/// Turns controller, keyboard, mouse and touch input on or off together.
	/// </summary>
	public static void SetInputEnabled(this UICamera cam, bool enabled)
	{
		cam.useController = enabled;
		cam.useKeyboard = enabled;
		cam.useMouse = enabled;
		cam.useTouch = enabled;
	}

	//Finds a component of the given type on the object or, depth first, on its children.
	public static TType GetComponentInChildren<TType>(GameObject objRoot)
	where TType : UnityEngine.Component
	{
		// The root's own component comes first. Then each child subtree is searched fully before
		// the next child.
		TType componentInChildren = objRoot.GetComponent<TType>();
		if (null == componentInChildren)
	    {
	        Transform tfRoot = objRoot.transform;
	        int numChildren = tfRoot.childCount;

	        for (int i = 0; i < numChildren; ++i)
	        {
	            componentInChildren = GetComponentInChildren<TType>(tfRoot.GetChild(i).gameObject);
	            if (null != componentInChildren)
	            {
	                break;
	            }
	        }
	    }
		return componentInChildren;
	}
}
