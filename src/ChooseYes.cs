/*
 * Turns its object into a tap button: a tap enlarges it 10% over 0.2 seconds, and once the first
 * touch ends or is cancelled it stops the tween, restores its size, plays the button sound and
 * sets NumbersGameMain.choiceMade to 1.
 */
using UnityEngine;
using System.Collections;

public class ChooseYes : MonoBehaviour {
    /// <summary>
    /// Per-instance guard, so only this object ignores repeat taps.
    /// </summary>
    bool beingTapped;
    Vector3 origScale;

    void OnTap(){ 

        if (beingTapped)
            return;

        beingTapped = true;

        origScale = gameObject.transform.localScale;

        LeanTween.scale(gameObject, origScale*1.1f, 0.2f);

        StartCoroutine(WaitForSelection());
    }

    IEnumerator WaitForSelection()
    {

        Touch touchinfo = Input.GetTouch(0);

        while (touchinfo.phase != TouchPhase.Ended && touchinfo.phase != TouchPhase.Canceled)
            {
                touchinfo = Input.GetTouch(0);
            yield return null;
            }

        LeanTween.cancel(gameObject);

        gameObject.transform.localScale = origScale;

        ((SoundManager)FindObjectOfType(typeof(SoundManager))).PlayEffect(SoundManager.ButtonPress);
        ((NumbersGameMain)FindObjectOfType(typeof(NumbersGameMain))).choiceMade = 1;
        beingTapped = false;
    } 
  
  
}
