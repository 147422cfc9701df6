/*
 * Drives a rule-texture fade on a RawImage material. SetRule sets _RuleTex, the coroutines move a
 * progress value between 0 and 1, and LateUpdate writes that value to _FadeProgress each frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RawImage))]
public class ImageFader : MonoBehaviour
{
    [SerializeField]
    private Texture2D fadeRule;

    private RawImage image;
    private float fadeProgress;

    private void Start()
    {
        SetRule(fadeRule);
        FadeImage(0);
    }

    public void SetRule(Texture2D rule) {
        fadeRule = rule;
        image = GetComponent<RawImage>();
        image.material.SetTexture("_RuleTex", rule);
    }

    /// <summary>
    /// Returns the coroutine without starting it; the caller runs it, for example with
    /// StartCoroutine.
    /// </summary>
    public IEnumerator FadeIn(float speed_sec = 2) {
        FadeImage(0);
        return PlayFade(0, 1, speed_sec);
    }

    public IEnumerator FadeOut(float speed_sec = 2) {
        FadeImage(1);
        return PlayFade(1, 0, speed_sec);
    }

    private IEnumerator PlayFade(float start, float end, float speed_sec) {
        float v = start;
        // The rate per second is the distance divided by the duration: 0 to 1 over 2 seconds moves
        // 0.5 per second. MoveTowards lands exactly on end, so the loop terminates.
        float step = Mathf.Abs(start - end) / speed_sec;
        while (v != end) {
            v = Mathf.MoveTowards(v, end, Time.deltaTime * step);
            FadeImage(v);
            yield return null;
        }
    }
    private void FadeImage(float value) {
        fadeProgress = value;
    }
    /// <summary>
    /// Writing the value in LateUpdate applies whatever progress the coroutine set during this
    /// frame.
    /// </summary>
    private void LateUpdate() {
        image.material.SetFloat("_FadeProgress", fadeProgress);
    }
}
