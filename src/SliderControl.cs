/*
 * Reads a draggable knob's x position along its parent bar as a value from -5 to +5, shows it in a
 * child TextMesh and tints the knob from one of two five-colour tables, one for each sign. Start
 * must run before initSlider, which measures the bar and takes the knob's renderer. Dragging only
 * begins after an OnTap and follows the finger until the touch ends.
 */
using UnityEngine;

public class SliderControl : MonoBehaviour {
	public float value;
	bool active;
	float minX,maxX;
	float snapMinX, snapMaxX;
	float rangeX;
	bool sliding;
	private Color[] diffColors;
	private Color[] easyColors;
	private Color defaultColor;
	private int currentCol;
	TextMesh t;
	Material m;
	
	// Use this for initialization
	void Start () 
	{
		value = 0f;
		active = false;
		diffColors = new Color[5];
		easyColors = new Color[5];
		easyColors[4] = new Color(153f/255f,205f/255f,137f/255f);
		easyColors[3] = new Color(189f/255f,205f/255f,116f/255f);
		easyColors[2] = new Color(205f/255f,204f/255f,108f/255f);
		easyColors[1] = new Color(205f/255f,186f/255f,96f/255f);
		easyColors[0] = new Color(221f/255f,178f/255f,75f/255f);
		diffColors[0] = new Color(221f/255f,158f/255f,74f/255f);
		diffColors[1] = new Color(221f/255f,143f/255f,74f/255f);
		diffColors[2] = new Color(221f/255f,125f/255f,67f/255f);
		diffColors[3] = new Color(221f/255f,99f/255f,67f/255f);
		diffColors[4] = new Color(212f/255f,63f/255f,67f/255f);
	}
	
	public void initSlider () {
		GameObject bar = transform.parent.gameObject;
		t = transform.FindChild("Value").GetComponent<TextMesh>();
		m = transform.GetComponent<Renderer>().material;
		// The knob's x range is the bar's world bounds, so the knob's centre can reach either end.
		minX = bar.transform.position.x - bar.GetComponent<Renderer>().bounds.size.x/2;
		maxX = bar.transform.position.x + bar.GetComponent<Renderer>().bounds.size.x/2;
		rangeX = maxX-minX;
		// Unused; these lie outside the bar, at ±95% of its width from the
		// centre.
		snapMaxX = minX+(rangeX/2) + (rangeX*0.95f);
		snapMinX = minX+(rangeX/2) - (rangeX*0.95f);
		defaultColor = m.color;
		currentCol = 0;
		SetValue();
		active = true;
		sliding = false;
	}
	
	public void stopSlider ()
	{
		active = false;
	}
	
	private void SetValue ()
	{
		float temp;
		int col = 0;
		
        // temp is the knob's position as 0-100 percent of the bar; the band from 49.5 to 50.5
        // reads as zero.
        temp = 100f * ((transform.position.x-minX)/rangeX);
		
		if (temp < 49.5f) // add diff
		{
			value = (50f-temp)/-10f;
			// Negative side: temp 20 gives value -3 and column 3, because the cast truncates
			// before the negation.
			col = (int)value * -1;
		}
		else if (temp > 50.5f)
		{
			// Positive side: temp 73 gives value 2.3, text +2.3 and column 2.
			value = (temp-50f)/10f;
			col = (int)value;
		}
		else
			value = 0f;
        
		if (value == 0f)
		{
            t.text = string.Empty;
			col = -1;
			// col -1 marks the default colour, so it is only reapplied after leaving zero.
			if (col != currentCol)
			{
				currentCol = col;
				m.color = defaultColor;
			}
        
        }
		else if (value > 0f)
		{
            t.text = string.Format("+{0:0.#}",value);
			// At the bar's ends value is 5 or -5 and the column would be 5, one past the
			// five-entry tables, so it is held at 4.
			if (col == 5)
				col = 4;
			if (col != currentCol)
			{
				currentCol = col;
				m.color = diffColors[col];
			}
		}
		else
		{
            t.text = string.Format("{0:0.#}",value);
			if (col == 5)
				col = 4;
			if (col != currentCol)
			{
				currentCol = col;
				m.color = easyColors[col];
			}
		}
	}
	
	public void OnTap()
	{
		if (!sliding)
			sliding = true;
	}
	
	// Update is called once per frame
	void Update () 
	{
		if (!active)
			return;
		
		if (sliding && Input.touchCount == 1)
		{
			Touch touchinfo = Input.GetTouch(0);
			
			if (touchinfo.phase == TouchPhase.Moved) 
			{
				Vector3 touchPos = new Vector3();
				touchPos = Camera.main.ScreenToWorldPoint( new Vector3(touchinfo.position.x, touchinfo.position.y, Camera.main.nearClipPlane));
				if (touchPos.x > maxX)
					touchPos.x = maxX;
				else if (touchPos.x < minX)
					touchPos.x = minX;
		
				touchPos.y = transform.position.y;
				touchPos.z = transform.position.z;
	        	transform.position = touchPos;
				
				SetValue();
			}
			else if (touchinfo.phase == TouchPhase.Ended) 
			{
				sliding = false;
			}
		}
		
	}
}
