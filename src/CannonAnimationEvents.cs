/*
 * Animation event hooks that switch the cannon opening's firing flag, which gates its shot loop.
 */
using UnityEngine;
public class CannonAnimationEvents : MonoBehaviour
{
    public CannonOpening cannonOpening;

    public void StartFire()
    {
        cannonOpening.firing = true;
    }

    public void StopFire()
    {
        cannonOpening.firing = false;
    }
}
