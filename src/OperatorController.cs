/*
 * Handles taps on an operator button. It plays the selection sound with a third argument chosen by
 * the operator kind, then makes this operator the current one in both LevelDisplayer and
 * LevelPlayer.
 */
using UnityEngine;

public class OperatorController : MonoBehaviour {
	
	LevelDisplayer lD;
	LevelPlayer lP;
	LevelManager lM;
	SoundManager sM;
	PowerOpManager pOM;
	
	/// <summary>
	/// Row index into lM.operatorInfo, and the value passed on as the selected operator.
	/// </summary>
	public int num;

	public bool selected;
	
	public bool disabled; 
	
	// Use this for initialization
	void Start () {
		lD = (LevelDisplayer) FindObjectOfType(typeof(LevelDisplayer));
		lP = (LevelPlayer) FindObjectOfType(typeof(LevelPlayer));
		lM = (LevelManager) FindObjectOfType(typeof(LevelManager));
		sM = (SoundManager) FindObjectOfType(typeof(SoundManager));
		pOM = (PowerOpManager) FindObjectOfType(typeof(PowerOpManager));

	}

	
	void OnTap(){
		// A tap is ignored while the button is disabled or while pOM.status is anything other than
		// Off.
		if (disabled || pOM.status != PowerOpManager.Off){
			return;
		}

	
		
		// Kinds 0, 1, 3 and 2 pass 1.0, 0.9, 0.8 and 1.1. Any other kind plays no sound, but the
		// operator is still selected below.
		switch (lM.operatorInfo[num,0]){
			
			case 0:
				sM.PlayEffect(SoundManager.OperatorSelect, 1, 1.0f);
				break;
				
				
			case 1:
				sM.PlayEffect(SoundManager.OperatorSelect, 1, 0.9f);
				break;
				
			case 3:
				sM.PlayEffect(SoundManager.OperatorSelect, 1, 0.8f);
				break;
				
			case 2:
				sM.PlayEffect(SoundManager.OperatorSelect, 1, 1.1f);
				break;
		}
		
		
	
		lD.UpdateSelectedOperatorDisplay(num);
		lP.currentOperator = num;

	}
	
}
