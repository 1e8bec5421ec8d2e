/*
 * Counts down from Timer each time the object is enabled and, once below zero, hands the object to
 * the pool registered in PoolManager under PoolName.
 */
using UnityEngine;
public class AutoRecover : MonoBehaviour
{
    public string PoolName;
    private float _CurTime;
    public float Timer = 1;

    // Update is called once per frame
    void Update()
    {
        _CurTime -= Time.deltaTime;
        if (_CurTime < 0)
        {
            PoolManager.PoolsArray[PoolName].RecoverGameObject(gameObject);
        }
    }
    private void OnEnable()
    {
        _CurTime = Timer;
    }
}
