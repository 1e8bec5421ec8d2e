/*
 * Moves a UI indicator back and forth across a bar while movement is on, and turns how close it
 * stops to the bar's middle into a scoring multiplier. Awake caches the bar's width and material,
 * OnEnable sets a shader range from the player's BodyFat, and GetDifferent reads the indicator's
 * current x position. That value only holds still once IsMove has been turned off.
 */
using UnityEngine;
using UnityEngine.UI;

public class AccuracyBar : MonoBehaviour
{
    [SerializeField]
    private Transform ArrorIndicator;

    public float speed = 5f;

    private bool movingRight = true;

    private bool _IsMove;

    public bool IsMove
    {
        get
        {
            return _IsMove;
        }
        set
        {
            _IsMove = value;
        }
    }

    private float _CurWidth;

    private Material _CurMat;

    private void Awake()
    {
        _CurWidth = GetComponent<RectTransform>().rect.width;
        _CurMat = GetComponent<Image>().material;
    }

    private void OnEnable()
    {
        // With BodyFat 40 the range is 1 - 60 * 0.005 = 0.7, and BodyFat 100 gives 1.
        _CurMat.SetFloat("_Color3Range", 1 - (100 - ControlPlayerManager.Instance.BodyFat) * 0.005f);
    }

    void Update()
    {
        //箭头移动
        if (IsMove)
        {
            Vector3 newPosition = ArrorIndicator.transform.localPosition;

            if (movingRight)
            {
                newPosition.x += speed * Time.deltaTime;
                // The sweep runs from -0.5 to 1.5 times the width around the centre x = width / 2.
                // It can pass either edge by one frame's step before turning back.
                if (newPosition.x >= _CurWidth * 1.5f)
                {
                    movingRight = false;
                }
            }
            else
            {
                newPosition.x -= speed * Time.deltaTime;
                if (newPosition.x <= -_CurWidth * 0.5f)
                {
                    movingRight = true;
                }
            }

            ArrorIndicator.transform.localPosition = newPosition;
        }
    }

    //获取差值
    public float GetDifferent()
    {
        // The distance from the centre is floored at 1 and the result is capped at 10. With
        // BodyFat 80 and a distance of 4 this gives 20 / 4 = 5, while a distance of 0.3 gives 20 /
        // 1 = 20, capped to 10.
        return Mathf.Min((100 - ControlPlayerManager.Instance.BodyFat) / Mathf.Max(Mathf.Abs(ArrorIndicator.transform.localPosition.x - _CurWidth / 2), 1), 10);
    }
}
