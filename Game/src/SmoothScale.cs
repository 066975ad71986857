using UnityEngine;

public class SmoothScale : MonoBehaviour {
	//what size do we begin as?
	private Vector3 currentScale;

	public Vector3 newScale;
	
	//how fast scale happens
	//defaults to 0.5f when not set

	public float smooth;



	// Use this for initialization
	void Start () {
		//assume we our current size is the same as the size we're starting at

		currentScale = newScale;
		// A value of 0 or less would never change the scale, so it falls back to 0.5.
		if(smooth<=0){
			smooth = 0.5f;
		}
	}
	
	// Update is called once per frame
	void FixedUpdate () {
		// Starts from newScale as set at Start, not from the transform's scale, so the first tick
		// already writes it.
		currentScale = Vector3.Lerp(currentScale, newScale, smooth);
		transform.localScale = currentScale;
		
	}
}
