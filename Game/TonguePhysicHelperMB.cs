/*
 * Tongue trigger handler that switches a touched dropped item into follow-tongue mode.
 */
using JetBrains.Annotations;
using UnityEngine;

public class TonguePhysicHelperMB : MonoBehaviour
{

    private int lastCatchedId;
    private int currentCatchedId;

    [UsedImplicitlyAttribute()]
    public void OnTriggerEnter2D(Collider2D other)
    {
        currentCatchedId = other.gameObject.GetInstanceID();

        // The last instance id is remembered, so touching the same object again in a row does not
        // re-enable the mode.
        if (lastCatchedId != currentCatchedId)
        {
            lastCatchedId = currentCatchedId;
            other.gameObject.GetComponent<DroppedScoreItemMB>().EnableFollowTongueMode();
        }
    }

    [UsedImplicitlyAttribute()]
    public void OnTriggerExit2D1(Collider2D other)
    {
        other.gameObject.GetComponent<DroppedScoreItemMB>().DisableFollowTongueMode();
    }
}
