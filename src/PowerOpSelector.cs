/*
 * Lets a tapped button select power-op powerOpNum. OnTap grows the button by 10% and starts a
 * coroutine that polls the first touch until it ends or is cancelled. The coroutine then restores
 * the scale, plays the press sound and waits for PowerOpManager.SelectPowerOp before it accepts
 * taps again.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
public class PowerOpSelector : MonoBehaviour {
    private static Vector3 origScale;
    public int powerOpNum;
    /// <summary>
    /// This flag is static, so while any selector is handling a tap, every selector ignores new
    /// taps.
    /// </summary>
    private static bool beingTapped = false;
    private void OnTap() {
        if (beingTapped) {
            return;
        }
        beingTapped = true;
        origScale = gameObject.transform.localScale;
        LeanTween.scale(gameObject, origScale * 1.1f, 0.25f);
        StartCoroutine(WaitForSelection());
    }

    private IEnumerator WaitForSelection() {
        Touch touchinfo = Input.GetTouch(0);
        while (touchinfo.phase != TouchPhase.Ended && touchinfo.phase != TouchPhase.Canceled) {
            touchinfo = Input.GetTouch(0);
            yield return null;
        }
        LeanTween.cancel(gameObject);
        gameObject.transform.localScale = origScale;
        ((SoundManager)FindObjectOfType(typeof(SoundManager))).PlayEffect(SoundManager.ButtonPress);
        yield return StartCoroutine(((PowerOpManager)FindObjectOfType(typeof(PowerOpManager))).SelectPowerOp(powerOpNum));
        beingTapped = false;
    }
}
