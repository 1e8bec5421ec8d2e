/*
 * A pooled pickup tied to one ControlActor owner; it fires its stored action when that owner
 * touches it. While an owner is set, FixedUpdate pulls the item toward the owner if Movable is on,
 * and turns its up axis toward the owner if FaceToOwner is on. The first contact with the owner
 * invokes CurAction and marks the item triggered. 0.3 seconds later it returns the item to the
 * "_Items" pool and plays a sound. OnEnable resets both flags for reuse.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;

public class ControlItem : MonoBehaviour
{
    public bool FaceToOwner;
    public ControlActor Owner { get => _Owner; set => _Owner = value; }
    public UnityAction CurAction { get => _CurAction; set => _CurAction = value; }
    public bool Movable { get => _Movable; set => _Movable = value; }

    private ControlActor _Owner;
    private ControlActor tempTarget;
    private UnityAction _CurAction;
    private Rigidbody2D _Rigidbody;
    private bool _Movable;
    private bool _IsTriggered;
    private void Awake()
    {
        _Rigidbody = GetComponent<Rigidbody2D>();
    }
    private void OnEnable()
    {
        _Movable = false;
        _IsTriggered = false;
    }
    private void FixedUpdate()
    {
        if (Owner)
        {
            if (Movable) _Rigidbody.MovePosition(Vector3.Lerp(transform.position, Owner.transform.position, Time.deltaTime * 6));
            if (FaceToOwner)
            {
                Vector3 diff = Owner.transform.position - transform.position;
                diff.z = 0;
                Quaternion rotTo = Quaternion.FromToRotation(Vector3.up, diff);
                transform.rotation = Quaternion.Slerp(transform.localRotation, rotTo, Time.deltaTime);
            }
        }
    }
    private void OnTriggerEnter2D(Collider2D collision)
    {
        // Stops repeat contacts from invoking the action again during the 0.3-second delay before
        // the item is recycled.
        if (_IsTriggered) return;
        tempTarget = collision.GetComponent<ControlActor>();
        if (tempTarget)
        {
            if (tempTarget == Owner)
            {
                CurAction.Invoke();
                _IsTriggered = true;
                DOVirtual.DelayedCall(0.3f, () =>
                {
                    PoolManager.PoolsArray["_Items"].RecoverGameObject(gameObject);
                    Kernal.SoundManagerAddOne.Instance.PlaySound("bo");
                });
            }
        }
    }
}
