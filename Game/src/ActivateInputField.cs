/*
 * On start, selects the required InputField and activates it so keyboard input goes straight into
 * it.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(InputField))]
public class ActivateInputField : MonoBehaviour {
    void Start () {
        InputField field = GetComponent<InputField>();

        field.Select();
        field.ActivateInputField();
    }
}//end activateInputField
