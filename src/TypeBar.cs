/*
 * Moves a highlight across a list of masked images at random intervals until stopped; BattlePanel
 * compares the highlighted index with the current action. ToggleRandom(true) starts RandomType.
 * ToggleRandom(false) only clears IsRandom, so the coroutine exits after its current wait without
 * advancing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TypeBar : MonoBehaviour
{
    public List<Image> MaskImage = new List<Image>();

    private int _CurIndex;

    private Color _OriColor;

    private bool _IsRandom;

    public int CurIndex
    {
        get
        {
            return _CurIndex;
        }
        set
        {
            // A negative value becomes 0, and any value at or past Count wraps to 0, so with three
            // images increments cycle 0, 1, 2, 0. The selected image turns clear and the others
            // get the original colour back.
            value = Mathf.Max(0, value);
            _CurIndex = value >= MaskImage.Count ? 0 : value;
            MaskImage[_CurIndex].color = Color.clear; //透明
            for (int i = 0; i < MaskImage.Count; i++)
            {
                if (i != _CurIndex)
                {
                    MaskImage[i].color = _OriColor;
                }
            }
        }
    }

    public bool IsRandom
    {
        get
        {
            return _IsRandom;
        }
        set
        {
            _IsRandom = value;
        }
    }

    private void Awake()
    {
        // The first image's colour is taken as the colour for every unselected image.
        _OriColor = MaskImage[0].color;
    }

    public void ToggleRandom(bool isOn)
    {
        IsRandom = isOn;
        if (isOn)
        {
            // One still waiting from an earlier turn is stopped, so only one advances the selection.
            StopAllCoroutines();
            StartCoroutine(RandomType());
        }
    }

    IEnumerator RandomType()
    {
        while (IsRandom)
        {
            // The wait runs from 0.1 up to 0.1 + (200 - Intelligence) * 0.003 seconds.
            // Intelligence 100 gives 0.1 to 0.4 s, and Intelligence 200 fixes it at 0.1 s.
            yield return new WaitForSeconds(Random.Range(0.1f, 0.1f + (200 - ControlPlayerManager.Instance.Intelligence) * 0.003f));
            // Checked again after the wait, so a stop during the wait leaves the index where the
            // player saw it.
            if (IsRandom)
            {
                CurIndex++;
            }
        }
    }
}
