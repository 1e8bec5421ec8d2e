/*
 * Component that stores the shooter and target units passed to Init.
 */
using UnityEngine;

public class ControlBlackHole : MonoBehaviour
{
    private ControlUnit _Shooter;
    private ControlUnit _Target;
    public void Init(ControlUnit shooter, ControlUnit target)
    {
        this._Shooter = shooter;
        this._Target = target;
    }
}
