/*
 * Holds a transform reference, a position as three floats and an integer direction.
 */
using UnityEngine;

public abstract class TransformBase : BehaviourBase
{
    public Transform transformBase;
    public float XPos;
    public float YPos;
    public float ZPos;
    public int Direction;
}
