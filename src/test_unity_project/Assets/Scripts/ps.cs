/*
 * Shows or hides the assigned GameObject by toggling its active state.
 */
using UnityEngine;

public class ps : MonoBehaviour
{

    public GameObject pS;

    public void StartPs()
    {
        pS.SetActive(true);
    }

    public void StopPs()
    {
        pS.SetActive(false);
    }
}
