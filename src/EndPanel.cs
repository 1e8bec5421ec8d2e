/*
 * Fades a background image from clear to black each time the panel is enabled, after waiting
 * DelayTime seconds. DelayTime has to be set before activation, as UIManager.ShowEndPanel does.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class EndPanel : MonoBehaviour
{
    [SerializeField]
    private Image BGImage;

    private float _DelayTime;

    public float DelayTime
    {
        get
        {
            return _DelayTime;
        }
        set
        {
            _DelayTime = value;
        }
    }

    private void OnEnable()
    {
        // Reset to clear so a re-enabled panel fades again from transparent.
        BGImage.color = Color.clear;
        StartCoroutine(EndGameProcess());
    }

    IEnumerator EndGameProcess()
    {
        yield return new WaitForSeconds(DelayTime);
        BGImage.DOColor(Color.black, 1.5f);
    }
}
