using UnityEngine;

public class LinearTimerMoverIgnoreY : MonoBehaviour {

	public Vector3 destination;

	public float delay;

	public float time;

	private float speed;
	private Vector3 direction;

	public bool amIEnabled;




	// Use this for initialization
	public void Start () {
		// A zero destination counts as unset and means staying where it is.
		if(destination==Vector3.zero){
			destination = transform.localPosition;
		}

		MoveToTimer(destination, delay, time);
	}
	
	// Update is called once per frame
	public void FixedUpdate () {
		//deltaTime is in seconds, we need milliseconds, so multiply by 1000
		float milliseconds = (Time.deltaTime * 1000f);

		if(amIEnabled){
			//but only x and z
			Vector3 destinationIgnoreY = new Vector3(destination.x, transform.localPosition.y, destination.z);

			if(delay>0){
				delay-=milliseconds;
			}else{
				if(time>0){
					time-=milliseconds;
					
					// speed is distance per millisecond, so after time runs out the piece has
					// covered about the whole distance; the last step is then snapped.
					transform.localPosition+=direction*speed*milliseconds;
				}else{
					//prevents diagonal wall jittering...
					time=0;
					transform.localPosition=destinationIgnoreY;
				}
			}
		}
	}

	public void MoveToTimer(Vector3 destination, float delay, float time){
		amIEnabled = true;
		this.destination = destination;
		this.time = time;
		this.delay = delay;
		
		Vector3 destinationIgnoreY = new Vector3(destination.x, transform.localPosition.y, destination.z);
		
		direction = (destinationIgnoreY - transform.localPosition).normalized;
		
		// With time 0 speed keeps its old value and the next tick just snaps to the destination.
		if(time!=0){
			speed = Vector3.Distance(transform.localPosition,destinationIgnoreY)/time;
		}
		
	}
}
