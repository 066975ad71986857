using UnityEngine;

/// <summary>
/// A button of the unit picker (".../PlayerChooseCanvas/PlayerChoosePanel"): the job and gender it picks for the unit
/// being added or edited.
/// </summary>
public class UnitChoice : MonoBehaviour
{
    public JobUtility.JobEnum job;
    public GenderUtility.GenderEnum gender;

    public void Pick()
    {
        GameObject.Find("Clients").GetComponent<TyrantGameAndLobbyClient>().ClickPickUnit(job, gender);
    }
}
