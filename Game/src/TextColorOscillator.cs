/*
 * While oscillate is set, eases the Text colour and its Outline colour, on each physics step,
 * toward either the secondary colours or the start colours, switching target every
 * maxOscillateTime steps. When oscillate is cleared, both snap back to the start colours captured
 * in Start.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
[RequireComponent(typeof(Outline))]
public class TextColorOscillator : MonoBehaviour {

    private Text text;
    private Color startColor;
    private Color outlineStartColor;

    public Color secondaryColor;
    public Color outlineSecondaryColor;
    public int maxOscillateTime;
    private bool oscillateSwitch;
    private int oscillateTime;
    private Outline outline;

    public float lerpIntensity;

    public bool oscillate;

    public void Start() {
        text = GetComponent<Text>();
        startColor = text.color;

        outline = GetComponent<Outline>();
        outlineStartColor = outline.effectColor;
    }

    public void FixedUpdate() {
        if (oscillate) {
            oscillateTime++;
            // With maxOscillateTime 10, the target switches every 10 fixed steps; a value of 0 or
            // less switches it on every step.
            if (oscillateTime >= maxOscillateTime) {
                oscillateTime = 0;
                oscillateSwitch = !oscillateSwitch;
            }

            if (oscillateSwitch) {
                // Lerp covers a fraction lerpIntensity of the remaining gap on each step, so 0.1
                // closes 10% per step, and the colour may not reach its target before the next
                // switch.
                text.color = Color.Lerp(text.color, secondaryColor, lerpIntensity);

                outline.effectColor = Color.Lerp(outline.effectColor, outlineSecondaryColor, lerpIntensity);
            } else {
                text.color = Color.Lerp(text.color, startColor, lerpIntensity);

                outline.effectColor = Color.Lerp(outline.effectColor, outlineStartColor, lerpIntensity);
            }
        } else {
            text.color = startColor;

            outline.effectColor = outlineStartColor;
        }
    }

}
