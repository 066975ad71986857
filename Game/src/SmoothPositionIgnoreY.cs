using UnityEngine;

public class SmoothPositionIgnoreY : SmoothPosition {

	


	// Use this for initialization
	public override void Start () {
		if(destination==Vector3.zero){
			destination = transform.localPosition;
		}
	}
	
	// Update is called once per frame
	public override void FixedUpdate () {
		// Each tick moves smooth of the remaining way in x and z only; y is left to whatever else
		// sets it.
		if(smooth>0 && amIEnabled==true){
			//but only x and z
			Vector3 smoothWithY = Vector3.Lerp(transform.localPosition, destination, smooth);

			transform.localPosition = new Vector3(smoothWithY.x, transform.localPosition.y, smoothWithY.z);
		}
	}
}
