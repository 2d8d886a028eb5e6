/*
 * Holds controller tuning and copies it onto a GameController, scaling both force limits by their
 * multipliers on the way. Because SetGameController always reads the unscaled asset values,
 * repeated calls don't compound: minForce 4 with multiplier 1 gives 4, and maxForce 20 with
 * multiplier 1.5 gives 30 every time.
 */
using UnityEngine;

public class GameControllerSO : ScriptableObject
{
    public float screenWhidthPartToMaxForce = 0.33f;
    public float minForce;
    public float maxForceMultiplayer = 1.5f;
    public float minForceMultiplayer = 1f;
    public float maxForce;
    public ForceMode forceMode;

    public LayerMask directionRaycasMask;
    public LayerMask checkBallMask;
    public float checkBallRate = 2f;
    public LayerMask transparencyMask;
    public Material defaultMaterial;
    public Material transpMaterial;

    public void SetGameController (GameController gc)
    {
        gc.screenWhidthPartToMaxForce = screenWhidthPartToMaxForce;
        gc.minForce = minForce * minForceMultiplayer;
        gc.maxForce = maxForce * maxForceMultiplayer;
        gc.forceMode = forceMode;
        gc.directionRaycasMask = directionRaycasMask;
        gc.checkBallMask = checkBallMask;
        gc.checkBallRate = checkBallRate;
        gc.transparencyMask = transparencyMask;
        gc.defaultMaterial = defaultMaterial;
        gc.transpMaterial = transpMaterial;
    }

}
