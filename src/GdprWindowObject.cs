/*
 * A WindowController subclass that adds no members of its own.
 */
using UnityEngine;

public class GdprWindowObject : WindowController
{
}
