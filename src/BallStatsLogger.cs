/*
 * Shows a live debug readout of one Ball every frame: its state, rigidbody velocity components and
 * squared magnitudes, drag values, collided count and the ball's limits beside the matching
 * settings values are joined into one string written to the assigned Text.
 */
using UnityEngine;
using UnityEngine.UI;

public class BallStatsLogger : MonoBehaviour
{

    public Text text;
    public Ball ball;

    void Update()
    {
        // Looks the Ball up again when the reference is missing or its object is inactive, so a
        // replacement ball is picked up; if none is found the text keeps its last value.
        if (ball == null || !ball.gameObject.activeSelf)
        {
            ball = FindObjectOfType<Ball>();
        }

        if (ball != null)
        {
            string text = "state:\n"
                + ball.State.ToString() + "\n"
                + "velocity sqrMagnitude:\n"
                + ball.rb.velocity.sqrMagnitude + "\n"
                + "angular velocity sqrMagnitude:\n"
                + ball.rb.angularVelocity.sqrMagnitude + "\n"
                + "rb.velocity.y:\n"
                + ball.rb.velocity.y + "\n"
                + "rb.velocity.x:\n"
                + ball.rb.velocity.x + "\n"
                + "rb.velocity.z:\n"
                + ball.rb.velocity.z + "\n"
                + "maxSlidingDownYVelocity: " + ball.maxSlidingDownYVelocity + "\n"
                + "drag:\n" + ball.rb.drag + "\n"
                + "angular drag:\n" + ball.rb.angularDrag + "\n"
                + "collided objects: " + ball.CollidedCount + "\n"
                + "drag dumping: " + ball.dragDumping + "\n"
                + "max drag: " + ball.maxDrag + "\n"
                + "max settings drag: " + ball.settings.maxDrag + "\n"
                + "max slowing Y velocity:\n"
                + "ball " + ball.maxSlowingYVelocity + "\n"
                + "settings " + ball.settings.maxSlowingYVelocity;
            this.text.text = text;
        }
    }
}
