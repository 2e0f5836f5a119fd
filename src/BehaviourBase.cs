/*
 * Gives derived behaviours a public created flag that starts false.
 */
using UnityEngine;

public class BehaviourBase : MonoBehaviour
{
    public bool created = false;
}
