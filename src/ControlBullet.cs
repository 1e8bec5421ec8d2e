/*
 * A pooled projectile that eases toward a target ControlActor, damages it on contact and then
 * applies a follow-up effect chosen by bullet type. Init sets the shooter, damage, scale and
 * speed, and its index picks a launch style. Update ages the bullet and steers it.
 * OnTriggerEnter2D accepts only the assigned target and deals Damage; 0.3 seconds later it runs
 * ProcessBulletEffect and returns the bullet to the "_Bullets" pool.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using static GlobalParameters;

public class ControlBullet : MonoBehaviour
{
    private bool _IsTriggered;
    protected float Timer;
    protected ControlActor _Shooter;
    protected ControlActor _Target;
    protected Rigidbody2D _Rigidbody;
    /// <summary>
    /// Damage and Speed here are defaults until Init overwrites them; LastTime is not set by Init,
    /// so it stays 6 seconds unless a subclass changes it.
    /// </summary>
    protected float LastTime = 6, Damage = 5, Speed = 2;

    public BulletType _CurBulletType;

    private void Awake()
    {
        _Rigidbody = GetComponent<Rigidbody2D>();
    }
    private void OnEnable()
    {
        // Cleared on reuse so a recycled bullet does not chase its previous target or keep its
        // previous speed.
        this._Target = null;
        this.Timer = 0;
        _IsTriggered = false;
        _Rigidbody.linearVelocity = Vector2.zero;
    }
    public void Init(ControlActor shooter, ControlActor target, float damage, Vector3 scale, float speed, int index = 0)
    {
        this._Shooter = shooter;
        transform.right = _Shooter.transform.right;
        this.Damage = damage;
        this.transform.localScale = scale;
        this.Speed = speed;
        // Index 0 homes at once, while 1 and 2 throw the bullet diagonally and only assign the
        // target after 0.6 seconds, which gives a spread of arcing shots.
        switch (index)
        {
            case 0:
                _Target = target;     
                break;
            case 1:
                // For unit up and right axes the sum has length about 1.41, so the impulse is
                // about 17 along the direction 45 degrees above the facing.
                _Rigidbody.AddForce((transform.up+transform.right) * 12, ForceMode2D.Impulse);
                _TempTarget = target;
                StartCoroutine(FocusTarget());
                break;
            case 2:
                _Rigidbody.AddForce((-transform.up+transform.right) * 12, ForceMode2D.Impulse);
                _TempTarget = target;
                StartCoroutine(FocusTarget());
                break;
        }
    }
    private void Update()
    {
        Timer += Time.deltaTime;
        // Lifetime cap: after 6 seconds the bullet is recycled if it never hit; a hit recycles it
        // itself after its delayed effect.
        if (Timer >= LastTime && !_IsTriggered) PoolManager.PoolsArray["_Bullets"].RecoverGameObject(gameObject);
        //持续追踪
        if (_Target)  MoveTrace();
    }

    protected virtual void MoveTrace()
    {
        // The lerp factor deltaTime times 2 covers a fixed fraction of the remaining gap each
        // frame, for example about 3 percent at 60 fps, so the bullet slows as it closes in.
        _Rigidbody.MovePosition(Vector3.Lerp(transform.position, _Target.transform.position, Time.deltaTime * 2));
    }
    public virtual void OnTriggerEnter2D(Collider2D collision)
    {
        ControlActor target = collision.GetComponent<ControlActor>();
        // _IsTriggered blocks a second hit while the delayed effect is pending, and a bullet still
        // in its 0.6-second launch phase has no _Target, so it hits nothing.
        if (!_IsTriggered && target&&_Target==target)
        {
            _IsTriggered = true;
            target.GetDamage(Damage);
            DOVirtual.DelayedCall(0.3f, () =>
            {
                ProcessBulletEffect();
                PoolManager.PoolsArray["_Bullets"].RecoverGameObject(gameObject);
            });
        }     
    }
    protected virtual void ProcessBulletEffect()
    {
        switch (_CurBulletType)
        {
            case BulletType.Fire:
                PoolManager.PoolsArray["_Particles"].BirthGameObject("Fire", transform.position, Quaternion.identity);
                break;
            case BulletType.Snow:
                _Target.AddBuff(ControlBuff.BuffType.Snow, 2.1f);
                break;
            case BulletType.Spike:
                // Spike, Cabbage and Puff add a quarter of Damage on top of the first hit, so 5
                // damage becomes 6.25 in total.
                _Target.GetDamage(Damage * 0.25f);
                break;
            case BulletType.Cabbage:
                _Target.GetDamage(Damage * 0.25f);
                break;
            case BulletType.Puff:
                _Target.GetDamage(Damage * 0.25f);
                break;
            case BulletType.Corn:
                _Target.AddBuff(ControlBuff.BuffType.Butter,1.5f);
                break;
            case BulletType.Cob:
                // The explosion spawns one unit below the target and is scaled to six times its
                // normal size.
                PoolManager.PoolsArray["_Particles"].BirthGameObject("DoomBoom",_Target.transform.position+Vector3.down, Quaternion.identity).transform.localScale = Vector3.one*6;
                break;
            default:
                break;
        }
    }
    ControlActor _TempTarget;
    /// <summary>
    /// Holds the target in _TempTarget so the launch impulse can carry the bullet out before homing
    /// starts.
    /// </summary>
    IEnumerator FocusTarget()
    {
        yield return new WaitForSeconds(0.6f);
        _Target = _TempTarget;
    }
}
