/*
 * A bullet variant that bounces between its target and its shooter. Each arrival at the current
 * destination damages whoever is there and flips the direction, so the shooter takes hits too.
 * Because the base _IsTriggered is never set here, the inherited lifetime check still recycles it
 * after LastTime.
 */
using UnityEngine;

public class ControlPopBullet : ControlBullet
{
    private bool _IsBack;

    public override void OnTriggerEnter2D(Collider2D collision)
    {
        ControlActor target = collision.GetComponent<ControlActor>();
        if (target)
        {            
            //投向目标
            if (!_IsBack&&_Target == target)
            {               
                // Values 11 to 99 pass, so a hit lands 89 times in 100; in the other 11 the object
                // is recovered to the "_Particles" pool without dealing damage.
                if (Random.Range(0, 100) > 10)
                {
                    target.GetDamage(Damage);
                    _IsBack = true;
                }
                else PoolManager.PoolsArray["_Particles"].RecoverGameObject(gameObject);
            }
            //投向自己
            else if (_IsBack&&_Shooter == target)
            {               
                if (Random.Range(0, 100) > 10)
                {
                    target.GetDamage(Damage);
                    _IsBack = false;
                }
                else PoolManager.PoolsArray["_Particles"].RecoverGameObject(gameObject);
            }
        }
    }
    protected override void MoveTrace()
    {
        // Here Speed scales the easing, whereas the base movement uses a fixed factor of 2.
        _Rigidbody.MovePosition(Vector3.Lerp(transform.position, _IsBack?_Shooter.transform.position:_Target.transform.position, Time.deltaTime * Speed));
        Vector3 diff = _Target.transform.position - transform.position;
        diff.z = 0;
        Quaternion rotTo = Quaternion.FromToRotation(Vector3.up, diff);
        transform.rotation = Quaternion.Slerp(transform.localRotation, rotTo, Time.deltaTime);
    }
}
