// Stand-in for the iTween animation library: a tween is an iTween component on the animated
// GameObject that moves its value a little every frame in Update (Time.deltaTime), then sends the
// "oncomplete" message and removes itself. Only the calls that the game's scripts make.
using System;
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
	#region Public types
	/// <summary>
	/// Easing curves. Each has In, Out and InOut forms, plus linear, spring and punch.
	/// </summary>
	public enum EaseType
	{
		easeInQuad, easeOutQuad, easeInOutQuad,
		easeInCubic, easeOutCubic, easeInOutCubic,
		easeInQuart, easeOutQuart, easeInOutQuart,
		easeInQuint, easeOutQuint, easeInOutQuint,
		easeInSine, easeOutSine, easeInOutSine,
		easeInExpo, easeOutExpo, easeInOutExpo,
		easeInCirc, easeOutCirc, easeInOutCirc,
		linear,
		spring,
		easeInBounce, easeOutBounce, easeInOutBounce,
		easeInBack, easeOutBack, easeInOutBack,
		easeInElastic, easeOutElastic, easeInOutElastic,
		punch
	}

	/// <summary>
	/// none plays once; loop restarts from the beginning; pingPong plays back and forth forever.
	/// </summary>
	public enum LoopType
	{
		none,
		loop,
		pingPong
	}
	#endregion

	private enum Kind
	{
		MoveTo, MoveFrom, MoveBy, MoveAdd,
		ScaleTo,
		RotateTo, RotateAdd,
		PunchPosition, PunchScale,
		ShakePosition,
		ValueTo,
		AudioTo,
		CameraFade
	}

	private const EaseType DefaultEase = EaseType.easeOutExpo;
	private const float DefaultTime = 1f;

	// Settings read from the arguments.
	private Kind kind;
	private Hashtable args;
	private float duration = DefaultTime;
	private float delay;
	private EaseType easeType = DefaultEase;
	private LoopType loopType = LoopType.none;
	private bool isLocal;
	private bool ignoreTimeScale;

	// Running state.
	private bool started;
	private bool stopped;
	private float elapsed;
	private bool reversed;

	// Values captured when the tween starts (after its delay).
	private Vector3 startVector;
	private Vector3 endVector;
	private object startValue;
	private object endValue;
	private AudioSource audioSource;

	private static GameObject cameraFade;
	private static float cameraFadeAlpha;

	#region Argument table
	/// <summary>
	/// Builds the argument table from name/value pairs: Hash("time", 1f, "easetype", ...).
	/// </summary>
	public static Hashtable Hash(params object[] args)
	{
		Hashtable table = new Hashtable(args.Length / 2);
		if (args.Length % 2 != 0) {
			Debug.LogError("iTween.Hash needs an even number of arguments (name, value pairs).");
			return table;
		}
		for (int i = 0; i < args.Length; i += 2) {
			table[args[i]] = args[i + 1];
		}
		return table;
	}
	#endregion

	#region Starting tweens
	public static void MoveTo(GameObject target, Hashtable args)
	{
		Launch(target, args, Kind.MoveTo);
	}

	public static void MoveFrom(GameObject target, Hashtable args)
	{
		Launch(target, args, Kind.MoveFrom);
	}

	public static void MoveFrom(GameObject target, Vector3 position, float time)
	{
		Launch(target, Hash("position", position, "time", time), Kind.MoveFrom);
	}

	/// <summary>
	/// Moves by "amount" (or "x"/"y"/"z"), in world units unless "islocal" is set.
	/// </summary>
	public static void MoveBy(GameObject target, Hashtable args)
	{
		Launch(target, args, Kind.MoveBy);
	}

	public static void MoveAdd(GameObject target, Hashtable args)
	{
		Launch(target, args, Kind.MoveAdd);
	}

	public static void ScaleTo(GameObject target, Hashtable args)
	{
		Launch(target, args, Kind.ScaleTo);
	}

	public static void RotateTo(GameObject target, Hashtable args)
	{
		Launch(target, args, Kind.RotateTo);
	}

	public static void RotateAdd(GameObject target, Hashtable args)
	{
		Launch(target, args, Kind.RotateAdd);
	}

	public static void RotateAdd(GameObject target, Vector3 amount, float time)
	{
		Launch(target, Hash("amount", amount, "time", time), Kind.RotateAdd);
	}

	/// <summary>
	/// Shakes the position by "amount" (or "x"/"y"/"z") in a fading wave, ending where it began.
	/// </summary>
	public static void PunchPosition(GameObject target, Hashtable args)
	{
		Launch(target, args, Kind.PunchPosition);
	}

	public static void PunchScale(GameObject target, Vector3 amount, float time)
	{
		Launch(target, Hash("amount", amount, "time", time), Kind.PunchScale);
	}

	/// <summary>
	/// Jitters the position randomly within "amount", fading out, ending where it began.
	/// </summary>
	public static void ShakePosition(GameObject target, Hashtable args)
	{
		Launch(target, args, Kind.ShakePosition);
	}

	public static void ShakePosition(GameObject target, Vector3 amount, float time)
	{
		Launch(target, Hash("amount", amount, "time", time), Kind.ShakePosition);
	}

	/// <summary>
	/// Tweens "from" to "to" (float, Vector2, Vector3 or Color) and sends each value to the
	/// "onupdate" method on "onupdatetarget" (default: the target).
	/// </summary>
	public static void ValueTo(GameObject target, Hashtable args)
	{
		Launch(target, args, Kind.ValueTo);
	}

	/// <summary>
	/// Tweens the volume of the target's AudioSource to "volume".
	/// </summary>
	public static void AudioTo(GameObject target, Hashtable args)
	{
		Launch(target, args, Kind.AudioTo);
	}

	/// <summary>
	/// Makes the screen fade object (nothing is drawn by the stand-in; it keeps the fade amount).
	/// </summary>
	public static GameObject CameraFadeAdd(Texture2D texture, int depth)
	{
		if (cameraFade == null) {
			cameraFade = new GameObject("iTween Camera Fade");
			cameraFadeAlpha = 0f;
		}
		return cameraFade;
	}

	/// <summary>
	/// Fades from the given amount of cover back to none.
	/// </summary>
	public static void CameraFadeFrom(float amount, float time)
	{
		CameraFade("CameraFadeFrom", amount, 0f, time);
	}

	/// <summary>
	/// Fades from the current cover to the given amount.
	/// </summary>
	public static void CameraFadeTo(float amount, float time)
	{
		CameraFade("CameraFadeTo", cameraFadeAlpha, amount, time);
	}

	private static void CameraFade(string caller, float from, float to, float time)
	{
		if (cameraFade == null) {
			Debug.LogError("iTween." + caller + ": call CameraFadeAdd first.");
			return;
		}
		Launch(cameraFade, Hash("from", from, "to", to, "time", time, "easetype", EaseType.linear), Kind.CameraFade);
	}

	/// <summary>
	/// Stops every tween running on the target, leaving its values where they are.
	/// </summary>
	public static void Stop(GameObject target)
	{
		if (target == null) {
			return;
		}
		foreach (iTween tween in target.GetComponents<iTween>()) {
			tween.stopped = true;
			Destroy(tween);
		}
	}

	private static void Launch(GameObject target, Hashtable args, Kind kind)
	{
		if (target == null) {
			Debug.LogError("iTween: the target GameObject is null.");
			return;
		}
		iTween tween = target.AddComponent<iTween>();
		tween.Setup(kind, args);
	}
	#endregion

	#region Setup
	private void Setup(Kind kind, Hashtable rawArgs)
	{
		this.kind = kind;
		// Names are matched without regard to case ("isLocal" and "islocal" are the same).
		args = new Hashtable();
		foreach (DictionaryEntry entry in rawArgs) {
			args[entry.Key.ToString().ToLowerInvariant()] = entry.Value;
		}

		if (args.ContainsKey("time")) {
			duration = ToFloat(args["time"]);
		}
		if (args.ContainsKey("delay")) {
			delay = ToFloat(args["delay"]);
		}
		if (args.ContainsKey("easetype")) {
			easeType = (EaseType)args["easetype"];
		}
		if (args.ContainsKey("looptype")) {
			loopType = (LoopType)args["looptype"];
		}
		if (args.ContainsKey("islocal")) {
			isLocal = (bool)args["islocal"];
		}
		if (args.ContainsKey("ignoretimescale")) {
			ignoreTimeScale = (bool)args["ignoretimescale"];
		}

		// Without a delay the start values are taken now, so a MoveFrom jumps at once.
		if (delay <= 0f) {
			Begin();
		}
	}

	/// <summary>
	/// Captures the start and end values from the object as it is now.
	/// </summary>
	private void Begin()
	{
		started = true;
		switch (kind) {
		case Kind.MoveTo:
			startVector = CurrentPosition;
			endVector = ReadVector("position", startVector);
			break;
		case Kind.MoveFrom:
			endVector = CurrentPosition;
			startVector = ReadVector("position", endVector);
			CurrentPosition = startVector;
			break;
		case Kind.MoveBy:
		case Kind.MoveAdd:
		case Kind.PunchPosition:
		case Kind.ShakePosition:
			startVector = CurrentPosition;
			endVector = ReadVector("amount", Vector3.zero);
			break;
		case Kind.ScaleTo:
			startVector = transform.localScale;
			endVector = ReadVector("scale", startVector);
			break;
		case Kind.PunchScale:
			startVector = transform.localScale;
			endVector = ReadVector("amount", Vector3.zero);
			break;
		case Kind.RotateTo:
			startVector = CurrentAngles;
			endVector = ReadVector("rotation", startVector);
			// Turn the short way round to each target angle.
			endVector = new Vector3(
				startVector.x + DeltaAngle(startVector.x, endVector.x),
				startVector.y + DeltaAngle(startVector.y, endVector.y),
				startVector.z + DeltaAngle(startVector.z, endVector.z));
			break;
		case Kind.RotateAdd:
			startVector = CurrentAngles;
			endVector = ReadVector("amount", Vector3.zero);
			break;
		case Kind.ValueTo:
		case Kind.CameraFade:
			startValue = args["from"];
			endValue = args["to"];
			break;
		case Kind.AudioTo:
			audioSource = GetComponent<AudioSource>();
			if (audioSource != null) {
				startValue = audioSource.volume;
				endValue = args.ContainsKey("volume") ? ToFloat(args["volume"]) : audioSource.volume;
			}
			break;
		}
	}
	#endregion

	#region Frame loop
	void Update()
	{
		if (stopped) {
			return;
		}
		float deltaTime = ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;

		if (!started) {
			delay -= deltaTime;
			if (delay > 0f) {
				return;
			}
			Begin();
		}

		elapsed += deltaTime;
		bool finished = elapsed >= duration;
		float t = duration <= 0f ? 1f : Mathf.Clamp(elapsed / duration, 0f, 1f);
		Apply(reversed ? 1f - t : t);

		if (!finished) {
			return;
		}
		switch (loopType) {
		case LoopType.loop:
			elapsed = 0f;
			break;
		case LoopType.pingPong:
			elapsed = 0f;
			reversed = !reversed;
			break;
		default:
			stopped = true;
			SendCallback("oncomplete", args["oncompleteparams"]);
			Destroy(this);
			break;
		}
	}

	/// <summary>
	/// Sets the animated value for progress t (0 at the start, 1 at the end).
	/// </summary>
	private void Apply(float t)
	{
		float e = Ease(easeType, t);
		switch (kind) {
		case Kind.MoveTo:
		case Kind.MoveFrom:
			CurrentPosition = startVector + (endVector - startVector) * e;
			break;
		case Kind.MoveBy:
		case Kind.MoveAdd:
			CurrentPosition = startVector + endVector * e;
			break;
		case Kind.ScaleTo:
			transform.localScale = startVector + (endVector - startVector) * e;
			break;
		case Kind.RotateTo:
			CurrentAngles = startVector + (endVector - startVector) * e;
			break;
		case Kind.RotateAdd:
			CurrentAngles = startVector + endVector * e;
			break;
		case Kind.PunchPosition:
			CurrentPosition = startVector + endVector * Punch(t);
			break;
		case Kind.PunchScale:
			transform.localScale = startVector + endVector * Punch(t);
			break;
		case Kind.ShakePosition:
			float strength = 1f - t;
			if (t >= 1f) {
				CurrentPosition = startVector;
			} else {
				CurrentPosition = startVector + new Vector3(
					UnityEngine.Random.Range(-endVector.x, endVector.x) * strength,
					UnityEngine.Random.Range(-endVector.y, endVector.y) * strength,
					UnityEngine.Random.Range(-endVector.z, endVector.z) * strength);
			}
			break;
		case Kind.ValueTo:
			SendCallback("onupdate", LerpValue(startValue, endValue, e));
			break;
		case Kind.AudioTo:
			if (audioSource != null) {
				float from = (float)startValue;
				audioSource.volume = from + ((float)endValue - from) * e;
			}
			break;
		case Kind.CameraFade:
			cameraFadeAlpha = (float)LerpValue(startValue, endValue, e);
			break;
		}
	}

	/// <summary>
	/// Sends the method named by args[name] to args[name + "target"] (default: this object).
	/// </summary>
	private void SendCallback(string name, object value)
	{
		string method = args[name] as string;
		if (string.IsNullOrEmpty(method)) {
			return;
		}
		GameObject receiver = args[name + "target"] as GameObject;
		if (receiver == null) {
			receiver = gameObject;
		}
		receiver.SendMessage(method, value, SendMessageOptions.DontRequireReceiver);
	}
	#endregion

	#region Helpers
	private Vector3 CurrentPosition
	{
		get { return isLocal ? transform.localPosition : transform.position; }
		set {
			if (isLocal) {
				transform.localPosition = value;
			} else {
				transform.position = value;
			}
		}
	}

	private Vector3 CurrentAngles
	{
		get { return isLocal ? transform.localEulerAngles : transform.eulerAngles; }
		set {
			if (isLocal) {
				transform.localEulerAngles = value;
			} else {
				transform.eulerAngles = value;
			}
		}
	}

	/// <summary>
	/// Reads a vector argument: the whole vector under key (a Vector3, Vector2 or Transform), with
	/// any "x", "y", "z" arguments replacing single parts. Parts not given keep fallback's.
	/// </summary>
	private Vector3 ReadVector(string key, Vector3 fallback)
	{
		Vector3 result = fallback;
		object value = args[key];
		if (value is Vector3) {
			result = (Vector3)value;
		} else if (value is Vector2) {
			Vector2 v2 = (Vector2)value;
			result = new Vector3(v2.x, v2.y, fallback.z);
		} else if (value is Transform) {
			Transform t = (Transform)value;
			result = isLocal ? t.localPosition : t.position;
		}
		if (args.ContainsKey("x")) {
			result.x = ToFloat(args["x"]);
		}
		if (args.ContainsKey("y")) {
			result.y = ToFloat(args["y"]);
		}
		if (args.ContainsKey("z")) {
			result.z = ToFloat(args["z"]);
		}
		return result;
	}

	private static object LerpValue(object from, object to, float e)
	{
		if (from is Vector3 && to is Vector3) {
			Vector3 a = (Vector3)from, b = (Vector3)to;
			return a + (b - a) * e;
		}
		if (from is Vector2 && to is Vector2) {
			Vector2 a = (Vector2)from, b = (Vector2)to;
			return new Vector2(a.x + (b.x - a.x) * e, a.y + (b.y - a.y) * e);
		}
		if (from is Color && to is Color) {
			Color a = (Color)from, b = (Color)to;
			return new Color(a.r + (b.r - a.r) * e, a.g + (b.g - a.g) * e, a.b + (b.b - a.b) * e, a.a + (b.a - a.a) * e);
		}
		float f = ToFloat(from);
		return f + (ToFloat(to) - f) * e;
	}

	private static float ToFloat(object value)
	{
		if (value == null) {
			return 0f;
		}
		return Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture);
	}

	private static float DeltaAngle(float from, float to)
	{
		float delta = (to - from) % 360f;
		if (delta > 180f) {
			delta -= 360f;
		} else if (delta < -180f) {
			delta += 360f;
		}
		return delta;
	}

	/// <summary>
	/// A wave that starts and ends at 0 and dies away: used by the punch tweens.
	/// </summary>
	private static float Punch(float t)
	{
		if (t <= 0f || t >= 1f) {
			return 0f;
		}
		return (float)(Math.Sin(t * Math.PI * 6.0) * (1.0 - t));
	}
	#endregion

	#region Easing
	/// <summary>
	/// Maps progress t in [0, 1] to eased progress (0 at t = 0, 1 at t = 1; may overshoot).
	/// </summary>
	private static float Ease(EaseType type, float t)
	{
		switch (type) {
		case EaseType.linear: return t;
		case EaseType.spring: return Spring(t);
		case EaseType.punch: return Punch(t);

		case EaseType.easeInQuad: return In(Quad, t);
		case EaseType.easeOutQuad: return Out(Quad, t);
		case EaseType.easeInOutQuad: return InOut(Quad, t);
		case EaseType.easeInCubic: return In(Cubic, t);
		case EaseType.easeOutCubic: return Out(Cubic, t);
		case EaseType.easeInOutCubic: return InOut(Cubic, t);
		case EaseType.easeInQuart: return In(Quart, t);
		case EaseType.easeOutQuart: return Out(Quart, t);
		case EaseType.easeInOutQuart: return InOut(Quart, t);
		case EaseType.easeInQuint: return In(Quint, t);
		case EaseType.easeOutQuint: return Out(Quint, t);
		case EaseType.easeInOutQuint: return InOut(Quint, t);
		case EaseType.easeInSine: return In(Sine, t);
		case EaseType.easeOutSine: return Out(Sine, t);
		case EaseType.easeInOutSine: return InOut(Sine, t);
		case EaseType.easeInExpo: return In(Expo, t);
		case EaseType.easeOutExpo: return Out(Expo, t);
		case EaseType.easeInOutExpo: return InOut(Expo, t);
		case EaseType.easeInCirc: return In(Circ, t);
		case EaseType.easeOutCirc: return Out(Circ, t);
		case EaseType.easeInOutCirc: return InOut(Circ, t);
		case EaseType.easeInBounce: return In(Bounce, t);
		case EaseType.easeOutBounce: return Out(Bounce, t);
		case EaseType.easeInOutBounce: return InOut(Bounce, t);
		case EaseType.easeInBack: return In(Back, t);
		case EaseType.easeOutBack: return Out(Back, t);
		case EaseType.easeInOutBack: return InOut(Back, t);
		case EaseType.easeInElastic: return In(Elastic, t);
		case EaseType.easeOutElastic: return Out(Elastic, t);
		case EaseType.easeInOutElastic: return InOut(Elastic, t);
		}
		return t;
	}

	// Each curve below is the "ease in" form; Out and InOut are made from it.
	private static double Quad(double t) { return t * t; }
	private static double Cubic(double t) { return t * t * t; }
	private static double Quart(double t) { return t * t * t * t; }
	private static double Quint(double t) { return t * t * t * t * t; }
	private static double Sine(double t) { return 1.0 - Math.Cos(t * Math.PI / 2.0); }
	private static double Expo(double t) { return t <= 0.0 ? 0.0 : Math.Pow(2.0, 10.0 * t - 10.0); }
	private static double Circ(double t) { return 1.0 - Math.Sqrt(Math.Max(0.0, 1.0 - t * t)); }
	private static double Back(double t) { const double s = 1.70158; return t * t * ((s + 1.0) * t - s); }

	private static double Elastic(double t)
	{
		if (t <= 0.0 || t >= 1.0) {
			return t <= 0.0 ? 0.0 : 1.0;
		}
		return -Math.Pow(2.0, 10.0 * t - 10.0) * Math.Sin((t * 10.0 - 10.75) * (2.0 * Math.PI / 3.0));
	}

	/// <summary>
	/// Ease-in bounce: the mirror of a ball dropping and bouncing three times.
	/// </summary>
	private static double Bounce(double t)
	{
		double u = 1.0 - t;
		double drop;
		if (u < 1.0 / 2.75) {
			drop = 7.5625 * u * u;
		} else if (u < 2.0 / 2.75) {
			u -= 1.5 / 2.75;
			drop = 7.5625 * u * u + 0.75;
		} else if (u < 2.5 / 2.75) {
			u -= 2.25 / 2.75;
			drop = 7.5625 * u * u + 0.9375;
		} else {
			u -= 2.625 / 2.75;
			drop = 7.5625 * u * u + 0.984375;
		}
		return 1.0 - drop;
	}

	/// <summary>
	/// Overshoots the end and settles on it.
	/// </summary>
	private static float Spring(float t)
	{
		if (t >= 1f) {
			return 1f;
		}
		return (float)(1.0 - Math.Cos(t * Math.PI * 2.5) * Math.Exp(-6.0 * t));
	}

	private static float In(Func<double, double> curve, float t)
	{
		return (float)curve(t);
	}

	private static float Out(Func<double, double> curve, float t)
	{
		return (float)(1.0 - curve(1.0 - t));
	}

	private static float InOut(Func<double, double> curve, float t)
	{
		if (t < 0.5f) {
			return (float)(curve(t * 2.0) / 2.0);
		}
		return (float)(1.0 - curve((1.0 - t) * 2.0) / 2.0);
	}
	#endregion
}
