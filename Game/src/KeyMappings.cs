/*
 * Serializable KeyCode fields for the player's key bindings, each starting at a default key that a
 * loaded copy of the settings can replace.
 */
using System;
using UnityEngine;

/// <summary>
/// The player's keys, part of the user settings.
/// </summary>
[Serializable]
public class KeyMappings
{
    public KeyCode abilityOne = KeyCode.Q;
    public KeyCode abilityTwo = KeyCode.W;
    public KeyCode abilityThree = KeyCode.E;
    public KeyCode abilityFour = KeyCode.R;
    public KeyCode ultimate = KeyCode.F;
    public KeyCode skipTurn = KeyCode.Space;
    public KeyCode cancelPremove = KeyCode.X;
    /// <summary>
    /// Unity's Alpha keys are the digits on the main keyboard row, so the keypad digits do not
    /// switch units.
    /// </summary>
    public KeyCode switchUnitOne = KeyCode.Alpha1;
    public KeyCode switchUnitTwo = KeyCode.Alpha2;
    public KeyCode switchUnitThree = KeyCode.Alpha3;
    public KeyCode switchUnitFour = KeyCode.Alpha4;
    public KeyCode switchNextUnit = KeyCode.Tab;
    public KeyCode switchToActiveUnit = KeyCode.C;
    public KeyCode centerCamera = KeyCode.V;
    public KeyCode scorescreen = KeyCode.BackQuote;
    public KeyCode debugSwitchPlayer = KeyCode.F2;
}
