/*
 * Starts the object fully transparent, then after the delay pulses its alpha up to one and back to
 * zero, each half lasting the interval.
 */
using UnityEngine;
using System.Collections;

public class IntervalFade : MonoBehaviour {
  [SerializeField] float _delay = 1.0f;
  [SerializeField] float _lifetime = 3.0f;
  [SerializeField] float _interval = 0.5f;

  void Start() {
    TweenAlpha.Begin(gameObject, 0.0f, 0.0f);
    StartCoroutine(FadeLoop());
    // Ends the pulsing loop by destroying the object.
    Destroy(gameObject, _lifetime);
  }

  IEnumerator FadeLoop() {
    yield return new WaitForSeconds(_delay);
    while (this != null) {
      TweenAlpha.Begin(gameObject, _interval, 1.0f);
      yield return new WaitForSeconds(_interval);
      TweenAlpha.Begin(gameObject, _interval, 0.0f);
      yield return new WaitForSeconds(_interval);
    }
  }
}
