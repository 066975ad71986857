using UnityEngine;

public class SmoothPosition : MonoBehaviour {
	//the first position we're going to hop to

	public Vector3 destination;

	//how fast moves happen
	//smooth <= 0.5f for no jitter apparently, but > 0.1f for decent speed

	public float smooth;

	public bool amIEnabled;

	


	// Use this for initialization
	public virtual void Start () {
		if(destination==Vector3.zero){
			destination = transform.localPosition;
		}
	}
	
	// Update is called once per frame
	public virtual void FixedUpdate () {
		// Covers smooth of the remaining distance each fixed tick, so it slows as it nears the
		// destination and never quite reaches it.
		transform.localPosition = Vector3.Lerp(transform.localPosition, destination, smooth);
	}
}
