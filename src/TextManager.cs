using UnityEngine;

/// <summary>
/// Scales and centres text objects by parenting them for a moment to this object.
/// </summary>
public class TextManager : MonoBehaviour {
	private GameObject textScaler;

	public Font gothamLight;
	public Font gothamLightItalic;
	public Font gothamMedium;
	public Font gothamBold;
	
	// how much to scale up/down text target
	private const float HeightAdjust = 1.000f;
	/// <summary>
	/// Numbers are scaled 1.3 times as tall as text for the same height request.
	/// </summary>
	private const float HeightNumericAdjust = 1.300f;

	// how far to move text so it is centred
	private const float CenterAdjust = 0.08893891f;
	/// <summary>
	/// Moves text down by a fraction of its height, e.g. height 2 with 0.08 gives centre - 0.16.
	/// </summary>
	private const float CenterNumericAdjust = 0.08f;

	private Vector3 scale = new Vector3();

	void Start () {
		scale.z = 1.0f;
		gothamLight = (Font)Resources.Load ("GothamRnd-Light", typeof(Font));
		gothamLightItalic = (Font)Resources.Load ("GothamRnd-LightIta", typeof(Font));
		gothamMedium = (Font)Resources.Load ("GothamRnd-Medium", typeof(Font));
		gothamBold = (Font)Resources.Load ("GothamRnd-Bold", typeof(Font));
	}
	
	// parent text object is scaled to required fontHeight 
	public void ScaleTextToHeight(GameObject obj, float height) {
		// NOTE: assumes current parentTextObject scale is in tact and that symbols in text scaleset are all one height
		// scale assuming the sprite font we are using is at highest resolution
		Transform tParent;
		
		// Sizes this scaler to the text's current height so the child keeps its world size on
		// attach; rescaling the parent then sets it to height.
		base.transform.position = obj.transform.position;
		Bounds bounds = obj.GetComponent<Renderer>().bounds;
		Vector3 size = bounds.size;
		scale.x = scale.y = size.y;
		base.transform.localScale = scale;
		tParent = obj.transform.parent;		// preserve any parent obj of passed text 
		                                    // (typically cards as they are scaled and moved within their onscreen panel area

		// now detach and scale appropriately
		obj.transform.parent = base.transform;
		// e.g. a text 0.5 high asked for 2 ends up at 0.5 / 0.5 * 2 = 2.
		scale.x = scale.y = height * HeightAdjust;
		base.transform.localScale = scale;
		obj.transform.parent = tParent;										// restore parent link at s  original scale
	}
	// parent text object is scaled to required fontHeight 
	public void ScaleNumericToHeight(GameObject obj, float height) {
		// NOTE: assumes current parentTextObject scale is in tact and that symbols in text scaleset are all one height
		// scale assuming the sprite font we are using is at highest resolution
		Transform tParent;
		
		base.transform.position = obj.transform.position;
		Bounds bounds = obj.GetComponent<Renderer>().bounds;
		Vector3 size = bounds.size;
		scale.x = scale.y = size.y;
		base.transform.localScale = scale;
		tParent = obj.transform.parent;		// preserve any parent obj of passed text 
		// (typically cards as they are scaled and moved within their onscreen panel area
		
		// now detach and scale appropriately
		obj.transform.parent = base.transform;
		// Same as ScaleTextToHeight, but with the larger numeric factor.
		scale.x = scale.y = height * HeightNumericAdjust;
		base.transform.localScale = scale;
		obj.transform.parent = tParent;										// restore parent link at s  original scale
	}
	
	// parent text object is scaled to required font Width (while maintaining aspect)
	public void ScaleTextToWidth(GameObject obj, float width) {
		// Same parent trick as the height methods, but it matches bounds width so the text keeps
		// its aspect ratio.
		Transform tParent = obj.transform.parent;
		
		base.transform.position = obj.transform.position;
		Bounds bounds = obj.GetComponent<Renderer>().bounds;
		Vector3 size = bounds.size;
		scale.x = scale.y = size.x;
		base.transform.localScale = scale;
		obj.transform.parent = base.transform;
		scale.x = scale.y = width;															// scale width to desired value
		base.transform.localScale = scale;
		obj.transform.parent = tParent;
	}

	public float GetYNumericCenteredOn (float height, float centre) {
		float resizeCentreAdjust = height * CenterNumericAdjust;
		return (centre - resizeCentreAdjust);
	}
	
	public float GetYCenteredOn (float height, float centre) {
		float resizeCentreAdjust = height * CenterAdjust;
		return (centre - resizeCentreAdjust);
	}

	public void ScaleGameObjectToHeight(GameObject objectToScale, float newHeight) {
		float ratio;
		Vector3 tScale;
		
		// make a note of the current layout and then detach target
		Transform tParent = objectToScale.transform.parent;
		// Detached so that localScale acts on world scale.
		objectToScale.transform.parent = null;
		
		// perform resize on target
		tScale = objectToScale.transform.localScale;
		// e.g. scale y 2 made 3 gives ratio 1.5; x is scaled by the same amount to keep the aspect
		// ratio. Zero scale y divides by zero.
		ratio = newHeight / tScale.y;
		tScale.y *= ratio;
		tScale.x *= ratio;
		objectToScale.transform.localScale = tScale;
		
		// restore any previous parent relationship
		objectToScale.transform.parent = tParent;
	}

	public void ScaleGameObjectToWidth(GameObject objectToScale, float newWidth) {
		float ratio;
		Vector3 tScale;
		
		// make a note of the current layout and then detach target
		Transform tParent = objectToScale.transform.parent;
		objectToScale.transform.parent = null;
		
		// perform resize on target
		tScale = objectToScale.transform.localScale;
		// Width counterpart; zero scale x divides by zero.
		ratio = newWidth / tScale.x;
		tScale.y *= ratio;
		tScale.x *= ratio;
		objectToScale.transform.localScale = tScale;
		
		// restore any previous parent relationship
		objectToScale.transform.parent = tParent;
	}


	// objects must be the same height
	public void CentreObjects(GameObject obj1, GameObject obj2, float centreX) {
		float wd1;
		float wd2;
		float wTot;
		Vector3 finalCard1;
		Vector3 finalCard2;

		wd1 = obj1.GetComponent<Renderer>().bounds.size.x;
		wd2 = obj2.GetComponent<Renderer>().bounds.size.x;
		wTot = wd1 + wd2;
		
		// get current centres of obj's
		finalCard1 = obj1.transform.position;
		finalCard2 = obj2.transform.position;
		
		// get left side font one
		finalCard1.x = centreX - (wTot / 2.0f) + (wd1 / 2.0f);
		finalCard2.x = centreX + (wTot / 2.0f) - (wd2 / 2.0f);
		obj1.transform.position = finalCard1;
		obj2.transform.position = finalCard2;
	}
	
	
	// objects must be the same height
	public void CentreObjects(GameObject obj1, GameObject obj2, GameObject obj3, float centreX) {
		float wd1;
		float wd2;
		float wd3;
		float wTot;
		Vector3 finalCard1;
		Vector3 finalCard2;
		Vector3 finalCard3;

		wd1 = obj1.GetComponent<Renderer>().bounds.size.x;
		wd2 = obj2.GetComponent<Renderer>().bounds.size.x;
		wd3 = obj3.GetComponent<Renderer>().bounds.size.x;
		wTot = wd1 + wd2 + wd3;
			
		// get current centres of obj's
		finalCard1 = obj1.transform.position;
		finalCard2 = obj2.transform.position;
		finalCard3 = obj3.transform.position;

		finalCard1.x = centreX - (wTot / 2.0f) + (wd1 / 2.0f);
		finalCard3.x = centreX + (wTot / 2.0f) - (wd3 / 2.0f);
		// The middle object sits right after the first one; the third is placed against the right
		// end.
		finalCard2.x = finalCard1.x + (wd1 / 2.0f) + (wd2 / 2.0f);
		
		obj1.transform.position = finalCard1;
		obj2.transform.position = finalCard2;
		obj3.transform.position = finalCard3;
	}

}
