/*
 * Forwards visibility callbacks, which Unity sends to components on an object with a Renderer, to
 * an optional Ball and to two inspector events. Any of these may be left unset.
 */
using UnityEngine;
using UnityEngine.Events;

public class InvisibilityKostyl : MonoBehaviour
{
    public Ball ball;
    public UnityEvent onBecameVisible;
    public UnityEvent onBecameInvisible;
    #region Staff

    void OnBecameInvisible()
	{
        if(ball != null)
        {
		    ball.OnBecameInvisible();
        }
        
        if(onBecameInvisible != null)
        {
            onBecameInvisible.Invoke();
        }
	}

	void OnBecameVisible()
	{
        if(ball != null)
        {
		    ball.OnBecameVisible();
        }
        
        if(onBecameVisible != null)
        {
            onBecameVisible.Invoke();
        }
	}

    #endregion
}
