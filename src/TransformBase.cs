using UnityEngine;

public abstract class TransformBase : BehaviourBase
{
    public Transform Heroes_Body;
    public float XPos;
    public float YPos;
    public float ZPos;
    public int Direction;
}
