/*
 * A follower that drains its target's ControlUnit by 10 damage per second, passing true for
 * noEffect.
 */
using UnityEngine;

public class ControlSun : ControlFollow
{
    private ControlUnit _TargetUnit;
    private void OnEnable()
    {
        _TargetUnit = _Target.GetComponent<ControlUnit>();
    }
    private void Update()
    {
        if (_TargetUnit)
            _TargetUnit.GetDamage(10 * Time.deltaTime,true);
    }
}
