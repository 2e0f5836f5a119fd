using UnityEngine;

public abstract class TransformBase : BehaviourBase
{
    public Transform transformBase;
    public float offsetXrepair;
    public float offsetZ;
    public float posY;
    public int indexSide;
}
