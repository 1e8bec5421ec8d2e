/*
 * Eases its position quickly toward a target object each frame, keeping a random offset chosen in
 * Init. Init must run before the first Update.
 */
using UnityEngine;

public class ControlFollow : MonoBehaviour
{
    protected GameObject _Target;
    private Vector3 _Offset;
    private void Update()
    {
        transform.position = Vector3.Lerp(transform.position, _Target.transform.position + _Offset, Time.deltaTime * 30);
    }
    public void Init(GameObject target)
    {
        _Target = target;
        if (_Target.GetComponent<Collider2D>()) _Offset = new Vector3(Random.Range(-2.1f, 2.1f), Random.Range(-6 - _Target.GetComponent<Collider2D>().bounds.center.y, 3 - _Target.GetComponent<Collider2D>().bounds.center.y), 0);
        else _Offset = Vector3.zero;
    }
}
