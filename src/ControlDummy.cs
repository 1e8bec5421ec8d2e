/*
 * A unit subclass that records a shooter and a target and keeps the shooter as a ControlActor when
 * it is one. It starts combat in Init and flashes black when hit.
 */
using UnityEngine;

public class ControlDummy : ControlUnit
{
    private ControlUnit _Shooter;
    private ControlUnit _Target;
    private ControlActor _ShooterActor;
    public void Init(ControlUnit shooter, ControlUnit target)
    {
        this._Shooter = shooter;
        this._Target = target;
        _ShooterActor = _Shooter as ControlActor;
        StartCombat();
    }
    public void GetHit(float damage = 0)
    {
        TriggerHitEffect(Color.black);
    }

    protected override void SpecialTarget()
    {
        switch (CurHeroType)
        {

        }
    }
}
