/*
 * Handles a tap on a power-operator slot. After the finger lifts, it selects operator 4 and this
 * slot, and buys the tool if none are owned. It then starts the matching PowerOpManager coroutine,
 * or hands control back if still none are owned. Per slot, lM.powerOpInfo[num,0] holds the tool id
 * and [num,1] the owned count.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PowerOpController : MonoBehaviour {

	private LevelDisplayer lD;
	private LevelPlayer lP;
	private LevelManager lM;
	private PowerOpManager pOM;
	private SoundManager sM;

	/// <summary>
	/// Static, so one flag is shared by every slot button, and a tap on any of them blocks the
	/// others until the sequence ends.
	/// </summary>
	static bool beingTapped;
	public int num;
	private static Vector3 origScale;
	
	void Awake () {
		//make local links
		lD = (LevelDisplayer)FindObjectOfType(typeof(LevelDisplayer));
		lP = (LevelPlayer)FindObjectOfType (typeof(LevelPlayer));
		lM = (LevelManager)FindObjectOfType (typeof(LevelManager));
		pOM = (PowerOpManager)FindObjectOfType(typeof(PowerOpManager));
		sM = (SoundManager)FindObjectOfType(typeof(SoundManager));
		beingTapped = false;
	}
	
	void OnTap(){
		// Taps are ignored while a power op is active, another slot is mid-tap, or the board is
		// cascading.
		if(pOM.status != PowerOpManager.Off || beingTapped || lP.amCascading)return;
		beingTapped = true;
		sM.PlayEffect(SoundManager.OperatorSelect,1,1f);
		// Stored before the grow tween so the exact size can be restored after the tween is
		// cancelled.
		origScale = gameObject.transform.localScale;
		LeanTween.scale(gameObject, origScale*1.1f, 0.25f);
		StartCoroutine(WaitForSelection());
	}

	IEnumerator WaitForSelection(){
		// Polls the first touch once per frame until it ends or is cancelled; this relies on a
		// touch being active when OnTap fires.
		Touch touchinfo = Input.GetTouch (0);
		while(touchinfo.phase != TouchPhase.Ended && touchinfo.phase != TouchPhase.Canceled){
			touchinfo = Input.GetTouch (0);
			yield return null;
		}
		LeanTween.cancel (gameObject); //cancel set animations
		gameObject.transform.localScale = origScale;

		((SoundManager)FindObjectOfType (typeof(SoundManager))).PlayEffect (SoundManager.Explode,5); //unique tool sfx

		lP.currentOperator = 4;
		lD.UpdateSelectedOperatorDisplay (lP.currentOperator);
		lP.currentPowerOp = num; //set what tool they're going to use
		lD.UpdatePowerOps();
		sM.PlayEffect (SoundManager.OperatorSelect,1,1f);
		
		// A zero owned count triggers the purchase flow, after which the count is reread from
		// pOM.powerOpOwned by tool id.
		if(lM.powerOpInfo[num,1] == 0){
			yield return StartCoroutine(pOM.RunToolPurchase(lM.powerOpInfo[num,0]));
			lM.powerOpInfo[num,1] = pOM.powerOpOwned[lM.powerOpInfo[num,0]];

			if(lM.powerOpInfo[num,1] > 0){ //if purchases succesful

				yield return new WaitForSeconds(.2f);//give delay for animations

				//reflect on UI
				for(int i = 0; i < lM.powerOpInfo[num,1]; i++){
				   lD.powerOpDisplayObjects[num].transform.FindChild("CountBadge").GetComponent<Renderer>().material.mainTexture = pOM.powerOpBadge;
				   lD.powerOpDisplayObjects[num].GetComponent<Renderer>().material.mainTexture = pOM.powerOpIcon[lM.powerOpInfo[num,0],0];
					sM.PlayEffect(SoundManager.GridPop);
					lD.powerOpDisplayObjects[num].transform.FindChild("CountBadge").transform.FindChild("Count").GetComponent<TextMesh>().text = (i+1).ToString(); 
					
					iTween.PunchScale(lD.powerOpDisplayObjects[num],iTween.Hash("x", lD.powerOpWidth*2f, "y", lD.powerOpWidth*2f, "Time", .25f)); //fancy tool animation
					yield return new WaitForSeconds(.3f);
				}
			}

		}
		// The tool coroutine is started, not awaited, so beingTapped clears while the tool is
		// still running.
		if(lM.powerOpInfo[num,1] > 0){ //run op if you do have it
			
			if(lM.powerOpInfo[num,0] == PowerOpManager.Nuke){
				StartCoroutine(pOM.DoNuke());
			}
			if(lM.powerOpInfo[num,0] == PowerOpManager.Spin){
				StartCoroutine(pOM.DoSpin());
			}
			if(lM.powerOpInfo[num,0] == PowerOpManager.Snipe){
				StartCoroutine(pOM.DoSnipe());
			}
			if(lM.powerOpInfo[num,0] == PowerOpManager.Shuffle){
				StartCoroutine(pOM.DoShuffle());
			}
			if(lM.powerOpInfo[num,0] == PowerOpManager.Swap){
				StartCoroutine(pOM.DoSwap());
			}
			if(lM.powerOpInfo[num,0] == PowerOpManager.Multiplier){
				StartCoroutine(pOM.DoMultiplier());
			}
			if(lM.powerOpInfo[num,0] == PowerOpManager.Plus1){
				StartCoroutine(pOM.DoPlus1());
			}
		}else{ //no ops owned, give back to players
			pOM.ReturnControlToOperators();

		}
		beingTapped = false;

	}


}
