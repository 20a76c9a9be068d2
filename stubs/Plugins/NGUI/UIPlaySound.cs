// Stand-in for NGUI's UIPlaySound: plays a clip on a UI event (silent here).
using UnityEngine;

/// <summary>
/// Plays audioClip when its trigger event arrives. No sound is played (NGUITools.PlaySound is
/// silent); volume and pitch are kept.
/// </summary>
public class UIPlaySound : MonoBehaviour
{
	public enum Trigger
	{
		OnClick,
		OnMouseOver,
		OnMouseOut,
		OnPress,
		OnRelease,
		Custom,
		OnEnable,
		OnDisable,
	}

	public AudioClip audioClip;
	public Trigger trigger = Trigger.OnClick;
	public float volume = 1f;
	public float pitch = 1f;

	public void Play()
	{
		NGUITools.PlaySound(audioClip, volume, pitch);
	}

	protected virtual void OnClick()
	{
		if (trigger == Trigger.OnClick && enabled) Play();
	}

	protected virtual void OnPress(bool isPressed)
	{
		if (!enabled) return;
		if ((isPressed && trigger == Trigger.OnPress) || (!isPressed && trigger == Trigger.OnRelease)) Play();
	}

	protected virtual void OnHover(bool isOver)
	{
		if (!enabled) return;
		if ((isOver && trigger == Trigger.OnMouseOver) || (!isOver && trigger == Trigger.OnMouseOut)) Play();
	}
}
