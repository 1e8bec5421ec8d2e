/*
 * A pooled, timed status effect that works on the ControlActor it is parented under.
 * HandleBuff(true) binds that actor, restarts the countdown and applies the effect. Update counts
 * down only while an actor is bound. DisableBuff unregisters from the actor, reverses the effect
 * through HandleBuff(false) and returns the object to the "_Buffs" pool.
 */
using UnityEngine;
using static GlobalParameters;

public class ControlBuff : MonoBehaviour
{
    public enum BuffType { Stun, Cucumber, Snow, Butter,Pumpkin }

    [SerializeField] private BuffType _CurBuff;
    public float LastTime { get => _LastTime; set => _LastTime = value; }
    public BuffType CurBuff { get => _CurBuff; set => _CurBuff = value; }
    public float Timer { get => _Timer; set => _Timer = value; }
    public float Power { get => _Power; set => _Power = value; }

    [SerializeField] private float _LastTime;
    private ControlActor _TargetUnit;
    private float _Timer;
    private float _Power;

    private void Awake()
    {
        Timer = LastTime;
    }
    private void OnEnable()
    {
        // Cleared on reuse, so a recycled buff stays idle until HandleBuff binds it to its new
        // parent again.
        this._TargetUnit = null;
        Timer = LastTime;
    }
    private void Update()
    {
        if (_TargetUnit)
        {
            Timer -= Time.deltaTime;
            HandleUpdateBuff();
            if (Timer <= 0) DisableBuff();
        }
    }

    public void HandleBuff(bool isOn)
    {
        // The actor is found lazily through the parent transform, so the buff must be parented
        // before HandleBuff is called; with no actor the call does nothing.
        if (!_TargetUnit) _TargetUnit = transform.parent?.GetComponent<ControlActor>();
        if (!_TargetUnit) return;
        if (isOn) Timer = LastTime;
        // Only Stun, Snow and Butter change the actor here; Cucumber and Pumpkin fall through with
        // no effect but still count down and disable.
        switch (CurBuff)
        {
            case BuffType.Stun:
                _TargetUnit.IsStun = isOn;
                _TargetUnit.IsAttacking = false;
                break;
            case BuffType.Snow:
                _TargetUnit.GetComponent<Animator>().speed = isOn ? 0.3f : 1;
                _TargetUnit.ChangeColor(isOn ? Blue : Color.white);
                break;
            case BuffType.Butter:
                _TargetUnit.IsStun = isOn;
                _TargetUnit.IsAttacking = false;
                _TargetUnit.GetComponent<Animator>().speed = isOn ? 0 : 1;
                break;
        }
    }

    private void HandleUpdateBuff()
    {
        switch (CurBuff)
        {

        }
    }

    public void DisableBuff()
    {
        _TargetUnit.RemoveBuff(this);
        HandleBuff(false);
        PoolManager.PoolsArray["_Buffs"].RecoverGameObject(gameObject);
    }


}
