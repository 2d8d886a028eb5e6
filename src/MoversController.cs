/*
 * Drives a group of Movers in one coroutine, stepping each every frame until all report done. It
 * then waits onDoneDelay seconds before invoking an optional callback. Movers are initialised
 * once, on the first start or reset. A restart or disable stops the running coroutine and snaps
 * every mover back to its start position.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections;

public class MoversController : MonoBehaviour {

    public bool moveOnStart, moveOnEnable;
    public float onDoneDelay = 1f;

    public Mover[] items;

    Coroutine moveCoroutine;
    bool inited;


    public void Start()
    {
        if(moveOnStart)
            StartMoving( null);
    }
    public void OnEnable()
    {
        if (moveOnEnable)
            StartMoving(null);
    }
    public void OnDisable()
    {
        ResetLocalPositions();
    }

    public void StartMoving(System.Action onDoneCallback)
    {
        if (!inited)
            Init();

        // A run still in progress is stopped and its movers are returned to start, so two
        // coroutines never step the same movers.
        if(moveCoroutine != null)
            ResetLocalPositions();

        moveCoroutine = StartCoroutine(Move(onDoneCallback));
    }

    IEnumerator Move(System.Action onDoneCallback)
    {
        bool done = false;
        while (!done)
        {
            done = true;
            // Every mover is stepped each frame, even one already done, and the loop ends only
            // when none returned false.
            for (int i = 0; i < items.Length; i++)
                if (!items[i].Move())
                    done = false;

            yield return null;
        }
        // Cleared before the delay, so a restart during the wait resets nothing and the earlier
        // callback still fires.
        moveCoroutine = null;


        yield return new WaitForSeconds(onDoneDelay);

        if (onDoneCallback != null)
            onDoneCallback();
    }

    public void ResetLocalPositions()
    {
        if (moveCoroutine != null)
        {
            StopCoroutine(moveCoroutine);
            moveCoroutine = null;
        }

        if (!inited)
            Init();

        for (int i = 0; i < items.Length; i++)
            items[i].ResetLocalPosition();
    }

    void Init()
    {
        for (int i = 0; i < items.Length; i++)
            items[i].Init();
        inited = true;
    }

}
