/// <summary>A NextTurnAdjustment that also plays the ability's closing animation.</summary>
public class PostNextTurnAdjustment : NextTurnAdjustment
{
}
