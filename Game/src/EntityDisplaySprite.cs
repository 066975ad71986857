using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
public class EntityDisplaySprite : EntityDisplay
{
	public SpriteRenderer spriteRenderer;
	
	// Public Variables
	public Sprite[] sprites;
	
	public int spritesIndex;
	protected int spriteArrayLength;

	// States
	public Vector2 currentFrame;

	public override void Start()
	{
		spriteRenderer = GetComponent<SpriteRenderer>();
	}

	public override void Update()
	{
		base.Update();
		
		// Treats the sprite array as 8 rows, with x as the column and y as the row; for example,
		// 32 sprites with frame (2,3) give 4*3+2 = 14.
		spritesIndex = (sprites.Length / 8 * (int)currentFrame.y) + (int)currentFrame.x;
		
		// currentFrame must stay inside the sheet, or this lookup throws.
		spriteRenderer.sprite = sprites [spritesIndex];
	}

	public override void setRendererEnabled(bool enabled)
	{
		spriteRenderer.enabled = enabled;
	}
}
