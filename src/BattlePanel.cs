/*
 * Runs a timed battle as a loop of rounds. Each round picks a random action; the player first
 * stops the accuracy bar and then stops the type bar. If the type bar's index matches the action,
 * points scaled by muscle stats and accuracy are awarded. PlayAction moves through the two stages
 * using AccuracyBar.IsMove and TypeBar.IsRandom as shared state, and ContinueNewRound restarts the
 * cycle after a delay. OnEnable resets the points and a 60-second countdown, and Update ends the
 * battle once time runs out.
 */
using DG.Tweening;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Kernal;

public class BattlePanel : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so other code reaches the last BattlePanel to wake.
    /// </summary>
    public static BattlePanel Instance;
    //根目录
    public Transform LStatusRoot;
    public Transform RStatusRoot;

    public TextMeshProUGUI LText;
    public TextMeshProUGUI RText;

    [SerializeField]
    private TextMeshProUGUI ActionNameText;

    [SerializeField]
    private AccuracyBar CurAccuracyBar;

    [SerializeField]
    private TypeBar CurTypeBar;

    [SerializeField]
    private Button ActionBtn;

    [SerializeField]
    private TextMeshProUGUI CountDownText;

    private float _CountDownTimer = 30;

    //属性动作
    private GlobalParameters.ActionType _CurAction;

    //双方点数
    private int _PlayerPoint;
    private int _EnemyPoint;

    /// <summary>
    /// The setter also updates the label through ActionTypeCN, which needs an entry for every
    /// ActionType value that can be picked.
    /// </summary>
    public GlobalParameters.ActionType CurAction
    {
        get
        {
            return _CurAction;
        }
        set
        {
            _CurAction = value;
            ActionNameText.text = GlobalParameters.ActionTypeCN[_CurAction];
        }
    }

    /// <summary>
    /// These setters refresh the score labels, so the += in PlayAction updates the display too.
    /// </summary>
    public int PlayerPoint
    {
        get
        {
            return _PlayerPoint;
        }
        set
        {
            _PlayerPoint = value;
            LText.text = _PlayerPoint.ToString();
        }
    }

    public int EnemyPoint
    {
        get
        {
            return _EnemyPoint;
        }
        set
        {
            _EnemyPoint = value;
            RText.text = _EnemyPoint.ToString();
        }
    }

    private void Awake()
    {
        Instance = this;
    }

    private void Start()
    {
        //初始化
        CurAction = GlobalParameters.ActionType.M2;
    }

    private void Update()
    {
        _CountDownTimer -= Time.deltaTime;
        // The timer keeps falling even when no battle is running, so a battle that begins after it
        // has passed zero ends on the next frame. Clearing IsBattle first stops this block from
        // firing again. A tie takes the end-panel path, not EndGameProcess.
        if (GameManager.Instance.IsBattle && _CountDownTimer <= 0)
        {
            GameManager.Instance.IsBattle = false;
            if (PlayerPoint > EnemyPoint)
            {
                GameManager.Instance.StartCoroutine(GameManager.Instance.EndGameProcess());
            }
            else
            {
                UIManager.Instance.EndGamePanel.SetActive(true);
            }
        }
        if (GameManager.Instance.IsBattle)
        {
            // The cast truncates, so 0.7 seconds left shows as 0.
            CountDownText.text = ((int)_CountDownTimer).ToString();

        }
    }

    private void OnEnable()
    {
        // OnEnable runs before Start. On the first enable, the random action chosen here is
        // replaced with M2 by Start.
        _CountDownTimer = 60;
        PlayerPoint = 0;
        EnemyPoint = 0;
        ContinueNewRound();
    }

    public GlobalParameters.ActionType GetRandomAction()
    {
        // Int Random.Range excludes its upper bound, so the index stays within the declared values
        // and each value is equally likely.
        return (GlobalParameters.ActionType)Enum.GetValues(typeof(GlobalParameters.ActionType)).GetValue(UnityEngine.Random.Range(0, (Enum.GetValues(typeof(GlobalParameters.ActionType))).Length));
    }

    public void UpdateStatus(GlobalParameters.StatusType st, int lnum, bool isRight = false)
    {
        RefreshRoot(st, lnum, isRight ? RStatusRoot : LStatusRoot);
    }

    private void RefreshRoot(GlobalParameters.StatusType st, int lnum, Transform croot)
    {
        for (int i = 0; i < croot.childCount; i++)
        {
            StatusIcon cs = croot.GetChild(i).GetComponent<StatusIcon>();
            // Every child icon whose type matches is updated, and children without a StatusIcon
            // are skipped.
            if (cs && cs.CurType == st)
            {
                cs.UpdateIcon(lnum);
            }
        }
    }

    /// <summary>
    /// 获取动作点数
    /// </summary>
    /// <param name="at"></param>
    /// <returns></returns>
    public float GetActionPoints(GlobalParameters.ActionType at)
    {
        float aBase = 0;
        //求出每个动作中，基础值。肌肉越高，点数越多
        switch (at)
        {
            case GlobalParameters.ActionType.M1: //左右前臂
                aBase = (ControlPlayerManager.Instance.LeftArm1Muscle + ControlPlayerManager.Instance.LeftArm2Muscle + 
                    ControlPlayerManager.Instance.RightArm1Muscle + ControlPlayerManager.Instance.RightArm2Muscle) / 4f; 
                break;
            case GlobalParameters.ActionType.M2: //胸大肌
                aBase = ControlPlayerManager.Instance.ChestMuscle;
                break;
            case GlobalParameters.ActionType.M3: //大腿
                aBase = (ControlPlayerManager.Instance.LeftLeg1Muscle + ControlPlayerManager.Instance.LeftLeg2Muscle +
                    ControlPlayerManager.Instance.RightLeg1Muscle + ControlPlayerManager.Instance.RightLeg2Muscle) / 4f;
                break;
        }
        // A negative muscle total counts as zero. The range below then becomes (5, 5), which
        // returns 5.
        aBase = Mathf.Max(0, aBase);

        // Int Random.Range excludes the max and returns min when max is not above it. With aBase 2
        // and a multiplier of 3 this becomes Range(5, 65), giving 5 to 64.
        return UnityEngine.Random.Range(5, (int)(5 + (aBase) * 10 * CurAccuracyBar.GetDifferent()));
    }

    /// <summary>
    /// 按键功能
    /// </summary>
    public void PlayAction()
    {
        // The first press freezes the accuracy bar, fixing the value GetDifferent will read, and
        // starts the type bar cycling. The second press stops the cycle and scores. A press when
        // both are stopped does nothing.
        if (CurAccuracyBar.IsMove)
        {
            CurAccuracyBar.IsMove = false;
            CurTypeBar.ToggleRandom(true);
        }
        else
        {
            if (CurTypeBar.IsRandom)
            {
                CurTypeBar.ToggleRandom(false);

                ActionBtn.interactable = false; //动画播放阶段不能点击

                // This relies on the TypeBar's image order matching ActionType's underlying
                // values.
                if ((int)CurAction == CurTypeBar.CurIndex)
                {
                    GameManager.Instance.Player.AddFloatText("SUCCESS", Color.green);
                    // The trigger name is the enum name, so the Animator needs a trigger named
                    // after each action.
                    GameManager.Instance.Player.Animator.SetTrigger(((GlobalParameters.ActionType)CurTypeBar.CurIndex).ToString());
                    Kernal.SoundManagerAddOne.Instance.PlaySound(GameManager.Instance.Player.CurHeroType.ToString());
                    // Points are computed here while the accuracy bar is still stopped;
                    // ContinueNewRound restarts it later.
                    PlayerPoint += (int)GetActionPoints(CurAction);
                    // The button stays disabled until this delayed call re-enables it: 1.5 s after
                    // a success, 0.5 s after a failure.
                    DOVirtual.DelayedCall(1.5f, () =>
                    {
                        ContinueNewRound();
                    });
                }
                else
                {
                    GameManager.Instance.Player.AddFloatText("FAILED", Color.red);
                    Kernal.SoundManagerAddOne.Instance.PlaySound("xiu");

                    DOVirtual.DelayedCall(0.5f, () =>
                    {
                        ContinueNewRound();
                    });
                }
            }
        }
    }

    /// <summary>
    /// 继续新一轮
    /// </summary>
    public void ContinueNewRound()
    {
        ActionBtn.interactable = true;
        CurAction = GetRandomAction();
        CurAccuracyBar.IsMove = true;
    }
}
