/*
 * Launches any entering Ball away from the point center, which is offset from this object. The
 * direction's XZ() part is added again, scaled by xzMultiplayer, and the result times force is
 * applied with forceMode.
 */
using UnityEngine;

public class Geyser : MonoBehaviour
{
    public float force;
    public ForceMode forceMode;

    public Vector3 center;
    public float xzMultiplayer = 1.5f;

    #region Staff
    
    void OnTriggerEnter(Collider other)
    {
        var ball = other.GetComponent<Ball>();
        if(ball != null)
        {
            Strike(ball);
        }
    }

    void Strike(Ball ball)
    {
        var direction = (ball.transform.position - (transform.position + center)).normalized;
        direction += direction.XZ() * xzMultiplayer;
        ball.rb .AddForce(direction * force, forceMode);
    }

    #endregion
}
