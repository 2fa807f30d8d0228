/*
 * Turns its object into a tap button: a tap enlarges it 15% over 0.25 seconds, and once the first
 * touch ends or is cancelled it snaps back, plays the button sound and sets
 * NumbersGameMain.choiceMade to 2.
 */
using UnityEngine;
using System.Collections;

public class ChooseNo : MonoBehaviour {

    static Vector3 origScale;
    /// <summary>
    /// Static, so one tap blocks every ChooseNo object until the coroutine ends.
    /// </summary>
    static bool beingTapped = false;


    void OnTap()
    {

        if (beingTapped)
            return;

        beingTapped = true;

        origScale = gameObject.transform.localScale;

        LeanTween.scale(gameObject, origScale * 1.15f, 0.25f);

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
        ((NumbersGameMain)FindObjectOfType(typeof(NumbersGameMain))).choiceMade = 2;
        beingTapped = false;
    }


}
