using UnityEngine;

public class Translator : MonoBehaviour {
	//the first position we're going to hop to

	public Vector3 destination;

	//how long we're going to spend doing this
	//for types of linear

	public float duration;

	//how long we've actually spent doing this
	//for types of Smooth

	public float runningTime;

	public float delay;
	

	private float speed;
	private Vector3 direction;

	public float jumpHeight;

	public MoveType mt;


	private float millisecondsPassed;

	public float jumpPeak;


	// Use this for initialization
	public void Start () {
		if(destination==Vector3.zero){
			destination = transform.localPosition;
		}
	}

	public void FixedUpdate(){
		//not perfect frame time on time measuring, but yaknow
		Tick(Time.deltaTime * 1000f);
	}
	
	public void Tick (float milliseconds) {
		millisecondsPassed = milliseconds;
		
		if(delay>0){
			delay-=millisecondsPassed;
		}else{
			switch(mt){
				case MoveType.Smooth:
					SmoothMove();
				break;
				case MoveType.Linear:
					//go in a straight line towards the destination
					LinearMove();
				break;
				case MoveType.Instant:
					InstantMove();
				break;
			}
		}
	}
	
	public void LinearMove(){
		Vector3 destinationIgnoreY = new Vector3(destination.x, transform.localPosition.y, destination.z);

		//while we move, add or remove our y stepout.
		float inBetweenY = HexGrid._instance.GetHighestTile(HexCoordinates.FromPosition(destination)).height * 0.5f;
		float currentY = 0;
		
		if(duration>0){
			duration-=millisecondsPassed;
			runningTime+=millisecondsPassed;
			
			transform.localPosition+=direction*speed*millisecondsPassed;

			if(jumpHeight!=0){
				// Elapsed plus remaining stays the whole move length, since both change by the
				// same amount each tick.
				float totalTime = runningTime+duration;

				//better smoothing, but we need to remember where our height has come from
				if(runningTime < duration){
					currentY = Mathf.Lerp(transform.localPosition.y, jumpPeak, (duration-(totalTime/2))/totalTime/5 * MasterSettings.instance.gameSettings.gameSpeed);
				}else{
					currentY = Mathf.Lerp(transform.localPosition.y, inBetweenY, (runningTime-(totalTime/2))/totalTime/5* MasterSettings.instance.gameSettings.gameSpeed);
				}
				transform.localPosition = new Vector3(transform.localPosition.x, currentY, transform.localPosition.z);
			}
		}else{
			//prevents diagonal wall jittering...
			duration=0;
			// x and z snap exactly to the destination and jump state clears, so the next move
			// starts flat.
			transform.localPosition=destinationIgnoreY;
			jumpPeak = 0;
			jumpHeight = 0;
		}
	}

	public void InstantMove(){
		transform.localPosition = new Vector3(destination.x, transform.localPosition.y, destination.z);
	}
	
	public void SmoothMove(){
		runningTime+=millisecondsPassed;

		// runningTime over duration goes 0 to 1; a duration of 0 divides by zero here.
		Vector3 smoothWithY = Vector3.Lerp(transform.localPosition, destination, runningTime/duration);

		transform.localPosition = new Vector3(smoothWithY.x, transform.localPosition.y, smoothWithY.z);

		// Once past duration it snaps to the full destination, y included, and stays there.
		if(runningTime>duration){
			transform.localPosition = destination;
			runningTime = duration;
		}
	}
	
	public void PreSetupMove(){
		runningTime = 0;
		
		jumpHeight = 0;
		jumpPeak = 0;

		//just to make sure it starts at the right place first
		if(destination!=Vector3.zero){
			// Moves to the previous destination first, so a new move starts from where the last
			// one was meant to end.
			transform.localPosition = new Vector3(destination.x, transform.localPosition.y, destination.z);
		}
	}

	public void SetUpSmoothMove(HexCoordinates destination, float delay, float duration){
		PreSetupMove();

		this.destination = HexCoordinates.ToWorldPosition(destination);
		this.delay = delay;
		this.duration = duration;
		mt = MoveType.Smooth;
	}

	//only for x and z, since we automatically add in our steps y
	public void SetUpLinearMove(Vector3 destination, float delay, float duration, bool jump){
		PreSetupMove();

		//where are we coming from
		float fromY = transform.localPosition.y;
		//where are we going to
		float toY = HexGrid._instance.GetHighestTile(HexCoordinates.FromPosition(destination)).height * 0.5f;

		//something to step out at
		float stepOut = Mathf.Lerp(fromY, toY ,0.5f); //middle of transition between height

		//if we're jumping, jump!
		if(jump){
			jumpHeight = MasterSettings.instance.internalSettings.addedJumpHeight;
		}

		jumpPeak = stepOut+jumpHeight;
		
		this.destination = destination;
		this.duration = duration;
		this.delay = delay;
		
		mt = MoveType.Linear;

		Vector3 destinationIgnoreY = new Vector3(destination.x, transform.localPosition.y, destination.z);
		
		direction = (destinationIgnoreY - transform.localPosition).normalized;
		

		if(duration!=0){
			// Direction and speed are in x and z only; y comes from the jump arc in LinearMove.
			speed = Vector3.Distance(transform.localPosition,destinationIgnoreY)/duration;
		}
	}
	
	/// <summary>
	/// Unlike SetUpLinearMove, this doesn't reset jump state or snap to the previous destination,
	/// and its direction includes y.
	/// </summary>
	public void SetUpLinearMoveWithY(Vector3 destination, float delay, float duration){
		this.destination = destination;
		this.duration = duration;
		this.delay = delay; 
		
		mt = MoveType.Linear;
		
		direction = (destination - transform.localPosition).normalized;
		
		
		if(duration!=0){
			speed = Vector3.Distance(transform.localPosition, destination)/duration;
		}
	}
	
	/// <summary>
	/// Here the third argument is used as the duration.
	/// </summary>
	public void SetUpLinearMove(HexCoordinates destinationCoords, float delay, float smooth, bool jump = false){
		SetUpLinearMove(HexCoordinates.ToWorldPosition(HexGrid._instance.GetHighestTile(destinationCoords)), delay, smooth, jump);
	}
	public void SetUpInstantMove(Vector3 destination, float delay){
		this.destination = destination;
		this.delay = delay;
		mt = MoveType.Instant;
	}
}
