/*
 * Shapes a fighter's body by pushing groups of bone transforms sideways by muscle stats, and
 * applies items that change those stats. It also shows damage, heal and text effects from object
 * pools and keeps the buffs attached to the actor. Awake runs InitMuscle, which records each
 * transform's starting world position and applies the first offset. UseItem and AddFullBodyMuscle
 * then raise stats on the ControlPlayerManager singleton and start UpdateMuscle, which tweens from
 * those recorded positions. Each actor reads muscle from that one singleton, on top of its own
 * strength values. StartCombat with isAI starts BodyShow, which scores random poses until the
 * battle ends.
 */
using DG.Tweening;
using Kernal;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class ControlActor : ControlUnit
{
    private List<float> _CriDamageList = new List<float>();
    /// <summary>
    /// Buffs currently attached to this actor. AddBuff keeps at most one entry per BuffType, and
    /// pooled buff objects are parented under this transform.
    /// </summary>
    internal List<ControlBuff> _CurBuffs = new List<ControlBuff>();
    /// <summary>
    /// Consumed from the front, one entry per ThumbAction call.
    /// </summary>
    private List<ControlDummy> DummiesList = new List<ControlDummy>();
    //下肢
    private List<Vector3> _OriLeftLeg1Pos = new List<Vector3>();
    /// <summary>
    /// Each _Ori list holds the untouched world positions captured by InitMuscle, in the same order
    /// as its serialized transform list. UpdateMuscle reads both lists with the same index i, so a
    /// transform list and its _Ori list must stay the same length and order.
    /// </summary>
    private List<Vector3> _OriLeftLeg2Pos = new List<Vector3>();
    private List<Vector3> _OriLeftLeg3Pos = new List<Vector3>();
    private List<Vector3> _OriRightLeg1Pos = new List<Vector3>();
    private List<Vector3> _OriRightLeg2Pos = new List<Vector3>();
    private List<Vector3> _OriRightLeg3Pos = new List<Vector3>();
    //上肢
    private List<Vector3> _OriLeftArm1Pos = new List<Vector3>();
    private List<Vector3> _OriLeftArm2Pos = new List<Vector3>();
    private List<Vector3> _OriLeftArm3Pos = new List<Vector3>();
    private List<Vector3> _OriRightArm1Pos = new List<Vector3>();
    private List<Vector3> _OriRightArm2Pos = new List<Vector3>();
    private List<Vector3> _OriRightArm3Pos = new List<Vector3>();
    private List<Vector3> _OriChestPos = new List<Vector3>();
    private List<Vector3> _OriBodyTrans = new List<Vector3>();
    private List<Vector3> _OriLeftUnderwearPos = new List<Vector3>();
    private List<Vector3> _OriRightUnderwearPos = new List<Vector3>();



    public Vector3 PositionFix;
    /// <summary>
    /// Both positions are captured in Start, after Awake has already run InitMuscle.
    /// </summary>
    private Vector3 OrignPos;
    private Vector3 TargetPos;
    private ControlActor _CurTarget;
    public ControlActor CurTarget
    {
        get { return _CurTarget; }
        set { _CurTarget = value; }
    }
    private Animator _Animator;


    private bool _IsPlayer;
    public bool IsPlayer
    {
        get { return _IsPlayer; }
        set { _IsPlayer = value; }
    }
    private bool _IsInvincible;
    public bool IsInvincible
    {
        get { return _IsInvincible; }
        set { _IsInvincible = value; }
    }

    public List<GlobalParameters.EquipType> EquipList;

    private bool _IsAttacking;
    public bool IsAttacking
    {
        get { return _IsAttacking; }
        set { _IsAttacking = value; }
    }
    private bool _IsMoving;
    public bool IsStun
    {
        get { return _IsStun; }
        set { _IsStun = value; }
    }
    private bool _IsStun;
    public bool IsMoving
    {
        get { return _IsMoving; }
        set { _IsMoving = value; }
    }
    public Animator Animator { get => _Animator; set => _Animator = value; }

    private Vector3 _TargetPos;
    /// <summary>
    /// Bone groups set in the Inspector. Each group is offset along each transform's own right
    /// axis. The hand lists pair with _OriLeftArm3Pos and _OriRightArm3Pos and use the forearm
    /// (Arm2) muscle value.
    /// </summary>
    [SerializeField] private List<Transform> _LeftArm1Trans;
    [SerializeField] private List<Transform> _LeftArm2Trans;
    [SerializeField] private List<Transform> _LeftHand1Trans;
    [SerializeField] private List<Transform> _RightArm1Trans;
    [SerializeField] private List<Transform> _RightArm2Trans;
    [SerializeField] private List<Transform> _RightHand1Trans;
    [SerializeField] private List<Transform> _ChestTrans;
    [SerializeField] private List<Transform> _LeftLeg1Trans; //左大腿
    [SerializeField] private List<Transform> _LeftLeg2Trans; //左小腿
    [SerializeField] private List<Transform> _LeftLeg3Trans;
    [SerializeField] private List<Transform> _RightLeg1Trans;
    [SerializeField] private List<Transform> _RightLeg2Trans;
    [SerializeField] private List<Transform> _RightLeg3Trans;
    [SerializeField] private List<Transform> _LeftUnerwearTrans; //左内裤
    [SerializeField] private List<Transform> _RightUnerwearTrans;
    [SerializeField] private List<Transform> _BodyTrans;
    /// <summary>
    /// InitMuscle runs here, so ControlPlayerManager.Instance must already exist when this actor
    /// wakes. Otherwise the first muscle lookup throws.
    /// </summary>
    private void Awake()
    {
        Animator = GetComponent<Animator>();
        InitMuscle();
    }
    private void Start()
    {
        OrignPos = transform.position;
        TargetPos = transform.position;
    }
    private void Update()
    {
    }
    /// <summary>
    /// For each bone group, stores the current world position and then moves the transform along
    /// its right axis by Mathf.Min(MaxMuscle, base strength + part muscle). Only the upper end is
    /// capped, so a negative sum pulls the bone the other way. Each call appends to the _Ori lists.
    /// UpdateMuscle relies on the first entries being the untouched positions, so this is meant to
    /// run once per actor.
    /// </summary>
    public void InitMuscle()
    {
        float maxM = GlobalParameters.MaxMuscle;

        float offsetRightStrength;
        float offsetChestStrength;
        for (int i = 0; i < _LeftArm1Trans.Count; i++)
        {
            _OriLeftArm1Pos.Add(_LeftArm1Trans[i].position);
            _LeftArm1Trans[i].position = _OriLeftArm1Pos[i] + _LeftArm1Trans[i].right * Mathf.Min(maxM, HandStrength + ControlPlayerManager.Instance.LeftArm1Muscle);
        }
        for (int i = 0; i < _RightArm1Trans.Count; i++)
        {
            _OriRightArm1Pos.Add(_RightArm1Trans[i].position);
            _RightArm1Trans[i].position = _OriRightArm1Pos[i] + _RightArm1Trans[i].right * Mathf.Min(maxM, HandStrength + ControlPlayerManager.Instance.RightArm1Muscle);
        }
        for (int i = 0; i < _LeftArm2Trans.Count; i++)
        {
            _OriLeftArm2Pos.Add(_LeftArm2Trans[i].position);
            _LeftArm2Trans[i].position = _OriLeftArm2Pos[i] + _LeftArm2Trans[i].right * Mathf.Min(maxM, HandStrength + ControlPlayerManager.Instance.LeftArm2Muscle);
        }
        for (int i = 0; i < _RightArm2Trans.Count; i++)
        {
            _OriRightArm2Pos.Add(_RightArm2Trans[i].position);
            _RightArm2Trans[i].position = _OriRightArm2Pos[i] + _RightArm2Trans[i].right * Mathf.Min(maxM, HandStrength + ControlPlayerManager.Instance.RightArm2Muscle);
        }
        for (int i = 0; i < _LeftHand1Trans.Count; i++)
        {
            _OriLeftArm3Pos.Add(_LeftHand1Trans[i].position);
            // The hand follows the forearm value LeftArm2Muscle, not a separate hand stat.
            _LeftHand1Trans[i].position = _OriLeftArm3Pos[i] + _LeftHand1Trans[i].right * Mathf.Min(maxM, HandStrength + ControlPlayerManager.Instance.LeftArm2Muscle);
        }
        for (int i = 0; i < _RightHand1Trans.Count; i++)
        {
            _OriRightArm3Pos.Add(_RightHand1Trans[i].position);
            _RightHand1Trans[i].position = _OriRightArm3Pos[i] + _RightHand1Trans[i].right * Mathf.Min(maxM, HandStrength + ControlPlayerManager.Instance.RightArm2Muscle);
        }
        // The chest gets an extra fifth of the absolute offset. For example, 0.5 gives 0.5 + 0.1 =
        // 0.6, and -0.5 gives -0.5 + 0.1 = -0.4.
        offsetChestStrength = Mathf.Min(maxM, ChestStrength + ControlPlayerManager.Instance.ChestMuscle);
        for (int i = 0; i < _ChestTrans.Count; i++)
        {
            _OriChestPos.Add(_ChestTrans[i].position);
            _ChestTrans[i].position = _OriChestPos[i] + _ChestTrans[i].right * (offsetChestStrength + Mathf.Abs(offsetChestStrength * 0.2f));
        }
        for (int i = 0; i < _BodyTrans.Count; i++)
        {
            _OriBodyTrans.Add(_BodyTrans[i].position);
            // The body uses the chest offset without the extra fifth.
            _BodyTrans[i].position = _OriBodyTrans[i] + _BodyTrans[i].right * Mathf.Min(maxM, ChestStrength + ControlPlayerManager.Instance.ChestMuscle);
        }
        for (int i = 0; i < _LeftUnerwearTrans.Count; i++)
        {
            _OriLeftUnderwearPos.Add(_LeftUnerwearTrans[i].position);
            // Left underwear, thigh and calf all follow LeftLeg1Muscle. Only the third left-leg
            // group reads LeftLeg2Muscle.
            _LeftUnerwearTrans[i].position = _OriLeftUnderwearPos[i] + _LeftUnerwearTrans[i].right * Mathf.Min(maxM, LegStrength + ControlPlayerManager.Instance.LeftLeg1Muscle);
        }
        //左
        for (int i = 0; i < _LeftLeg1Trans.Count; i++)
        {
            _OriLeftLeg1Pos.Add(_LeftLeg1Trans[i].position);
            _LeftLeg1Trans[i].position = _OriLeftLeg1Pos[i] + _LeftLeg1Trans[i].right * Mathf.Min(maxM, LegStrength + ControlPlayerManager.Instance.LeftLeg1Muscle);

        }
        for (int i = 0; i < _LeftLeg2Trans.Count; i++)
        {
            _OriLeftLeg2Pos.Add(_LeftLeg2Trans[i].position);
            _LeftLeg2Trans[i].position = _OriLeftLeg2Pos[i] + _LeftLeg2Trans[i].right * Mathf.Min(maxM, LegStrength + ControlPlayerManager.Instance.LeftLeg1Muscle);
        }
        for (int i = 0; i < _LeftLeg3Trans.Count; i++)
        {
            _OriLeftLeg3Pos.Add(_LeftLeg3Trans[i].position);
            _LeftLeg3Trans[i].position = _OriLeftLeg3Pos[i] + _LeftLeg3Trans[i].right * Mathf.Min(maxM, LegStrength + ControlPlayerManager.Instance.LeftLeg2Muscle);
        }
        //右
        offsetRightStrength = Mathf.Min(maxM, LegStrength + ControlPlayerManager.Instance.RightLeg1Muscle);
        for (int i = 0; i < _RightUnerwearTrans.Count; i++)
        {
            _OriRightUnderwearPos.Add(_RightUnerwearTrans[i].position);
            _RightUnerwearTrans[i].position = _OriRightUnderwearPos[i] + _RightUnerwearTrans[i].right * offsetRightStrength;
        }
        for (int i = 0; i < _RightLeg1Trans.Count; i++)
        {
            _OriRightLeg1Pos.Add(_RightLeg1Trans[i].position);
            _RightLeg1Trans[i].position = _OriRightLeg1Pos[i] + _RightLeg1Trans[i].right * offsetRightStrength;
        }
        for (int i = 0; i < _RightLeg2Trans.Count; i++)
        {
            _OriRightLeg2Pos.Add(_RightLeg2Trans[i].position);
            _RightLeg2Trans[i].position = _OriRightLeg2Pos[i] + _RightLeg2Trans[i].right * offsetRightStrength;
        }
        for (int i = 0; i < _RightLeg3Trans.Count; i++)
        {
            _OriRightLeg3Pos.Add(_RightLeg3Trans[i].position);
            _RightLeg3Trans[i].position = _OriRightLeg3Pos[i] + _RightLeg3Trans[i].right * Mathf.Min(maxM, LegStrength + ControlPlayerManager.Instance.RightLeg2Muscle);
        }
    }
    /// <summary>
    /// Re-applies the muscle formula from InitMuscle to the groups of one body part, tweening each
    /// transform from its recorded original position over 0.9 s. It does nothing for a dead actor
    /// or for Head. Parts made of two groups move the second group only after a 0.9 s wait, so the
    /// limb grows in two stages. A new call during a running tween starts another DOMove on the
    /// same transforms.
    /// </summary>
    IEnumerator UpdateMuscle(GlobalParameters.BodyParts bp)
    {
        float maxM = GlobalParameters.MaxMuscle;
        float dur = .9f;
        if (IsDead)
            yield break;
        switch (bp)
        {
            case GlobalParameters.BodyParts.LeftArm1:
                for (int i = 0; i < _LeftArm1Trans.Count; i++)
                {
                    // Only this case sets Ease.OutExpo. Every other tween here uses DOTween's
                    // default ease.
                    _LeftArm1Trans[i].DOMove(_OriLeftArm1Pos[i] + _LeftArm1Trans[i].right * Mathf.Min(maxM, HandStrength + ControlPlayerManager.Instance.LeftArm1Muscle), dur).SetEase(Ease.OutExpo);
                }
                break;
            case GlobalParameters.BodyParts.LeftArm2:
                for (int i = 0; i < _LeftArm2Trans.Count; i++)
                {
                    _LeftArm2Trans[i].DOMove(_OriLeftArm2Pos[i] + _LeftArm2Trans[i].right * Mathf.Min(maxM, HandStrength + ControlPlayerManager.Instance.LeftArm2Muscle), dur);
                }
                yield return new WaitForSeconds(dur);
                for (int i = 0; i < _LeftHand1Trans.Count; i++)
                {
                    _LeftHand1Trans[i].DOMove(_OriLeftArm3Pos[i] + _LeftHand1Trans[i].right * Mathf.Min(maxM, HandStrength + ControlPlayerManager.Instance.LeftArm2Muscle), dur);
                }
                break;

            case GlobalParameters.BodyParts.RightArm1:
                for (int i = 0; i < _RightArm1Trans.Count; i++)
                {
                    _RightArm1Trans[i].DOMove(_OriRightArm1Pos[i] + _RightArm1Trans[i].right * Mathf.Min(maxM, HandStrength + ControlPlayerManager.Instance.RightArm1Muscle), dur);
                }
                break;
            case GlobalParameters.BodyParts.RightArm2:
                for (int i = 0; i < _RightArm2Trans.Count; i++)
                {
                    _RightArm2Trans[i].DOMove(_OriRightArm2Pos[i] + _RightArm2Trans[i].right * Mathf.Min(maxM, HandStrength + ControlPlayerManager.Instance.RightArm2Muscle), dur);
                }
                yield return new WaitForSeconds(dur);
                for (int i = 0; i < _RightHand1Trans.Count; i++)
                {
                    _RightHand1Trans[i].DOMove(_OriRightArm3Pos[i] + _RightHand1Trans[i].right * Mathf.Min(maxM, HandStrength + ControlPlayerManager.Instance.RightArm2Muscle), dur);
                }
                break;
            case GlobalParameters.BodyParts.Chest:
                float cmoff = Mathf.Min(maxM, ChestStrength + ControlPlayerManager.Instance.ChestMuscle);
                for (int i = 0; i < _ChestTrans.Count; i++)
                {
                    // Same chest formula as InitMuscle, c + |0.2c|. The body groups below use
                    // plain c.
                    _ChestTrans[i].DOMove(_OriChestPos[i] + _ChestTrans[i].right * (cmoff + Mathf.Abs(cmoff * 0.2f)), dur);
                }
                yield return new WaitForSeconds(dur);
                for (int i = 0; i < _BodyTrans.Count; i++)
                {
                    _BodyTrans[i].DOMove(_OriBodyTrans[i] + _BodyTrans[i].right * cmoff, dur);
                }
                break;
            case GlobalParameters.BodyParts.LeftLeg1:
                float lloff1 = Mathf.Min(maxM, LegStrength + ControlPlayerManager.Instance.LeftLeg1Muscle);
                //左
                for (int i = 0; i < _LeftUnerwearTrans.Count; i++)
                {
                    _LeftUnerwearTrans[i].DOMove(_OriLeftUnderwearPos[i] + _LeftUnerwearTrans[i].right * lloff1, dur);
                }
                for (int i = 0; i < _LeftLeg1Trans.Count; i++)
                {
                    _LeftLeg1Trans[i].DOMove(_OriLeftLeg1Pos[i] + _LeftLeg1Trans[i].right * lloff1, dur);
                }
                // Thigh and underwear move first, then the calf after the wait, all by the
                // LeftLeg1 value.
                yield return new WaitForSeconds(dur);
                for (int i = 0; i < _LeftLeg2Trans.Count; i++)
                {
                    _LeftLeg2Trans[i].DOMove(_OriLeftLeg2Pos[i] + _LeftLeg2Trans[i].right * lloff1, dur);
                }
                break;
            case GlobalParameters.BodyParts.LeftLeg2:
                float lloff2 = Mathf.Min(maxM, LegStrength + ControlPlayerManager.Instance.LeftLeg2Muscle);
                for (int i = 0; i < _LeftLeg3Trans.Count; i++)
                {
                    _LeftLeg3Trans[i].DOMove(_OriLeftLeg3Pos[i] + _LeftLeg3Trans[i].right * lloff2, dur);
                }
                break;
            case GlobalParameters.BodyParts.RightLeg1:
                float rloff1 = Mathf.Min(maxM, LegStrength + ControlPlayerManager.Instance.RightLeg1Muscle);
                //右
                for (int i = 0; i < _RightUnerwearTrans.Count; i++)
                {
                    _RightUnerwearTrans[i].DOMove(_OriRightUnderwearPos[i] + _RightUnerwearTrans[i].right * rloff1, dur);
                }
                for (int i = 0; i < _RightLeg1Trans.Count; i++)
                {
                    _RightLeg1Trans[i].DOMove(_OriRightLeg1Pos[i] + _RightLeg1Trans[i].right * rloff1, dur);
                }
                yield return new WaitForSeconds(dur);
                for (int i = 0; i < _RightLeg2Trans.Count; i++)
                {
                    _RightLeg2Trans[i].DOMove(_OriRightLeg2Pos[i] + _RightLeg2Trans[i].right * rloff1, dur);
                }
                break;
            case GlobalParameters.BodyParts.RightLeg2:
                float rloff = Mathf.Min(maxM, LegStrength + ControlPlayerManager.Instance.RightLeg2Muscle);
                for (int i = 0; i < _RightLeg3Trans.Count; i++)
                {
                    _RightLeg3Trans[i].DOMove(_OriRightLeg3Pos[i] + _RightLeg3Trans[i].right * rloff, dur);
                }
                break;
            case GlobalParameters.BodyParts.Head:
                break;
        }
        yield return null;
    }

    /// <summary>
    /// Only an AI-driven actor starts the posing loop. A call with isAI false does nothing here.
    /// </summary>
    public override void StartCombat(bool isAI = false)
    {
        if (isAI)
        {
            StartCoroutine(BodyShow());
        }
    }
    /// <summary>
    /// Plays the move sound, marks the actor as moving and scrolls the battle background. IsPlayer
    /// is inverted before being passed on.
    /// </summary>
    void MoveToTarget()
    {
        SoundManagerAddOne.Instance.PlaySound("xiu");
        IsMoving = true;
        UIManager.Instance.MovingBattleBG(!IsPlayer);
    }
    /// <summary>
    /// AI posing loop. It runs while a battle is on, and the flag is checked again after each wait.
    /// </summary>
    IEnumerator BodyShow()
    {
        string[] actions = { "M1", "M2", "M3" };
        // Average of the three base strengths. It is used only to scale the points given on a
        // matching pose.
        float strength = (LegStrength + HandStrength + ChestStrength) / 3;
        while (GameManager.Instance.IsBattle)
        {
            // Higher Intelligence shortens the upper end of the wait. For example, Intelligence 50
            // gives a wait between 3 and 4.6 seconds.
            yield return new WaitForSeconds(Random.Range(3f, 5.1f - Intelligence / 100f));
            // A battle that ended during the wait gets no more poses or points.
            if (!GameManager.Instance.IsBattle)
                yield break;
            GlobalParameters.ActionType ga = BattlePanel.Instance.GetRandomAction();
            // A match against the panel's current action scores. The feedback text and sound
            // always go to GameManager.Instance.Enemy, whichever actor runs this loop.
            if (ga == BattlePanel.Instance.CurAction)
            {
                GameManager.Instance.Enemy.AddFloatText("SUCCESS", Color.green);
                SoundManagerAddOne.Instance.PlaySound(GameManager.Instance.Enemy.CurHeroType.ToString());
                Animator.SetTrigger(ga.ToString());
                // This is the float overload of Random.Range, truncated to int. For example,
                // strength 0.4 gives (0.4+0.6)*60 = 60, so the award is between 5 and 69.
                // Mathf.Max keeps the upper bound at least 10 when strength is very negative.
                BattlePanel.Instance.EnemyPoint += (int)Random.Range(5, 10 + Mathf.Max(0, (strength + 0.6f) * 60));
            }
            else
            {
                SoundManagerAddOne.Instance.PlaySound("xiu");
                GameManager.Instance.Enemy.AddFloatText("FAILED", Color.red);
            }
        }
    }
    /// <summary>
    /// The count check guards DummyTrigger, whose RemoveAt(0) would throw on an empty list.
    /// </summary>
    public void ThumbAction()
    {
        if (DummiesList.Count > 0)
            DummyTrigger();
    }
    public void AttackStoped()
    {
        IsAttacking = false;
    }

    public void TriggerMiss()
    {
        AddFloatText("MISS", Color.red);
    }

    /// <summary>
    /// Applies one color to every renderer in CurSRender.
    /// </summary>
    public void ChangeColor(Color c)
    {
        foreach (var item in CurSRender)
        {
            item.color = c;
        }
    }

    /// <summary>
    /// Spawns a pooled Heal effect and parents it to the actor so it follows the actor.
    /// </summary>
    public void GetHeal(float amount)
    {
        var go = PoolManager.PoolsArray["_Particles"].BirthGameObject("Heal", transform.position, Quaternion.identity);
        go.transform.SetParent(transform);
    }


    void DummyTrigger()
    {
        DummiesList.RemoveAt(0);
    }

    /// <summary>
    /// Invincibility skips both the hit flash and the bleed. noEffect only suppresses the flash, so
    /// blood still shows.
    /// </summary>
    public override void GetDamage(float damage, bool noEffect = false, bool bloodEnhanced = false)
    {
        if (IsInvincible)
            return;
        if (!noEffect)
            TriggerHitEffect(Color.red);
        ShowBlood(transform, damage, bloodEnhanced);
    }

    /// <summary>
    /// Spawns a pooled bleed effect at t but parents it to this actor, keeping its world position,
    /// then resets its scale. Pooled objects may come back with old settings. The system is stopped
    /// before SetBleed or SetEnhancedBleed because Unity does not allow changing main.duration
    /// while a particle system is playing. Play starts it with the new values.
    /// </summary>
    internal void ShowBlood(Transform t, float damage, bool bloodEnhanced = false)
    {
        ParticleSystem ps = PoolManager.PoolsArray["_Particles"].BirthGameObject("EnemyBleed", t.position, Quaternion.identity).GetComponent<ParticleSystem>();
        ps.transform.SetParent(transform, true);
        ps.transform.position = t.position;
        ps.transform.localScale = Vector3.one;
        ps.Stop();
        if (bloodEnhanced)
            SetEnhancedBleed(ps, damage);
        else
            SetBleed(ps, damage);
        ps.Play();
    }
    /// <summary>
    /// Damage is multiplied by 10 before the same clamps as SetBleed, with higher caps. For
    /// example, the 100 passed by UseItem becomes 1000, which gives a duration of 0.39 s, a speed
    /// of 15 and a rate of 900.
    /// </summary>
    internal void SetEnhancedBleed(ParticleSystem ps, float damage)
    {
        damage *= 10;
        ParticleSystem.MainModule psm = ps.main;
        psm.duration = Mathf.Max(0.1f, Mathf.Min(damage / 100, .39f));
        psm.startSpeed = Mathf.Max(1f, Mathf.Min(damage / 5, 15f));
        ParticleSystem.EmissionModule pse = ps.emission;
        pse.rateOverTime = Mathf.Max(30f, Mathf.Min(damage * 10f, 900));
    }
    /// <summary>
    /// Each value is clamped between a floor and a cap. For example, damage 20 gives a duration of
    /// 0.2 s, a speed of 4 and a rate of 200. Damage 0 or below gives the floors: 0.1 s, 1 and 30.
    /// </summary>
    internal void SetBleed(ParticleSystem ps, float damage)
    {
        ParticleSystem.MainModule psm = ps.main;
        psm.duration = Mathf.Max(0.1f, Mathf.Min(damage / 100, .3f));
        psm.startSpeed = Mathf.Max(1f, Mathf.Min(damage / 5, 6f));
        ParticleSystem.EmissionModule pse = ps.emission;
        pse.rateOverTime = Mathf.Max(30f, Mathf.Min(damage * 10f, 300));
    }

    IEnumerator EquipProcessAfterAttack(float damage)
    {
        yield return null;
    }
    IEnumerator BeforeAttackSkill()
    {
        yield return null;
    }

    /// <summary>
    /// Spawns a pooled text object around the actor, with x jittered between -1.5 and 1.5 and y
    /// between -0.3 and 0.6. It sets the color and text, then fires the "Up" animation trigger.
    /// </summary>
    public void AddFloatText(string text, Color c)
    {
        GameObject go = PoolManager.PoolsArray["_Particles"].BirthGameObject("FloatText", transform.position + new Vector3(Random.Range(-1.5f, 1.5f), Random.Range(-0.3f, 0.6f), 0f), Quaternion.identity);
        go.GetComponent<TextMeshPro>().color = c;
        go.GetComponent<TextMeshPro>().text = text;
        go.GetComponent<Animator>().SetTrigger("Up");
    }
    /// <summary>
    /// Uses the FloatTextChinese prefab and a wider x jitter, from -1.5 to 3, than the other
    /// overloads.
    /// </summary>
    public void AddFloatTextChinese(string text, Color c)
    {
        GameObject go = PoolManager.PoolsArray["_Particles"].BirthGameObject("FloatTextChinese", transform.position + new Vector3(Random.Range(-1.5f, 3f), Random.Range(-0.3f, 0.6f), 0f), Quaternion.identity);
        go.GetComponent<TextMeshPro>().color = c;
        go.GetComponent<TextMeshPro>().text = text;
        go.GetComponent<Animator>().SetTrigger("Up");
    }
    /// <summary>
    /// Same jitter as AddFloatText, shifted by the caller's offset.
    /// </summary>
    public void AddFloatTextChinese(string text, Color c, Vector3 offset)
    {
        GameObject go = PoolManager.PoolsArray["_Particles"].BirthGameObject("FloatTextChinese", transform.position + new Vector3(Random.Range(-1.5f, 1.5f), Random.Range(-0.3f, 0.6f), 0f) + offset, Quaternion.identity);
        go.GetComponent<TextMeshPro>().color = c;
        go.GetComponent<TextMeshPro>().text = text;
        go.GetComponent<Animator>().SetTrigger("Up");
    }

    #region Buff
    /// <summary>
    /// If a buff of this type is already attached, no new one is made. A positive time is added to
    /// its Timer and null is returned, so callers must handle null. Otherwise a buff named after
    /// the type is taken from the _Buffs pool. Zero or negative time and power keep the prefab's
    /// own values.
    /// </summary>
    public virtual ControlBuff AddBuff(ControlBuff.BuffType bname, float time = -1, float power = -1, bool keepOri = false, Vector3 offset = default(Vector3))
    {
        for (int i = 0; i < _CurBuffs.Count; i++)
        {
            if (_CurBuffs[i].CurBuff == bname)
            {
                if (time > 0)
                    _CurBuffs[i].Timer += time;
                return null;
            }
        }
        ControlBuff cb = PoolManager.PoolsArray["_Buffs"].BirthGameObject(bname.ToString(), transform.position, Quaternion.identity, true).GetComponent<ControlBuff>();
        if (time > 0)
        {
            cb.LastTime = time;
            cb.Timer = time;
        }
        if (power > 0)
        {
            cb.Power = power;
        }
        cb.transform.SetParent(transform);
        cb.transform.localPosition = Vector3.zero;
        _CurBuffs.Add(cb);
        if (!keepOri)
            cb.transform.localPosition += new Vector3(0f, (0.6f + GetComponent<Collider2D>().offset.y + GetComponent<Collider2D>().bounds.size.y * .5f) / transform.localScale.y);
        else
            cb.transform.localPosition += offset;
        // The buff is handled only after it is in _CurBuffs, so HasBuff already reports it during
        // HandleBuff.
        cb.HandleBuff(true);
        return cb;
    }
    /// <summary>
    /// Ignores a buff that is not in this actor's list, so it is never returned to the pool twice
    /// through here.
    /// </summary>
    public virtual void RemoveBuff(ControlBuff cb)
    {
        if (_CurBuffs.Contains(cb))
        {
            _CurBuffs.Remove(cb);
            PoolManager.PoolsArray["_Buffs"].RecoverGameObject(cb.gameObject);
        }
    }
    /// <summary>
    /// Does not remove entries itself. Each matching buff's DisableBuff does the teardown.
    /// </summary>
    public virtual void RemoveBuff(ControlBuff.BuffType ct)
    {
        for (int i = 0; i < _CurBuffs.Count; i++)
        {
            if (_CurBuffs[i].CurBuff == ct)
            {
                _CurBuffs[i].DisableBuff();
            }
        }
    }
    public virtual void RemoveAllBuff()
    {
        // Backwards, since DisableBuff takes each buff out of the list.
        for (int i = _CurBuffs.Count - 1; i >= 0; i--)
        {
            _CurBuffs[i].DisableBuff();
        }
    }
    /// <summary>
    /// Linear scan by type. AddBuff keeps at most one buff per type.
    /// </summary>
    public virtual bool HasBuff(ControlBuff.BuffType ct)
    {
        for (int i = 0; i < _CurBuffs.Count; i++)
        {
            if (_CurBuffs[i].CurBuff == ct)
            {
                return true;
            }
        }
        return false;
    }

    #endregion
    /// <summary>
    /// Steroids can be refused for the wrong route, and a refused item returns before any stat,
    /// animation or sound. An accepted steroid changes the shared ControlPlayerManager stats. A
    /// body use also spawns a needle and an enhanced bleed of 100. Food changes stats by FoodType.
    /// Any item then plays the "Use" trigger and the hero sound, and a non-head part tweens to its
    /// new size.
    /// </summary>
    public void UseItem(GridItemProperties gip, GlobalParameters.BodyParts bp, Transform t)
    {
        if (gip is SteroidItemProperties sip)
        {
            //注射不可将道具用于头部
            if (bp == GlobalParameters.BodyParts.Head && sip.InWay == GlobalParameters.InType.Inject)
                return;
            //口服不可将道具用于躯体
            if (bp != GlobalParameters.BodyParts.Head && sip.InWay == GlobalParameters.InType.Oral)
                return;
            if (bp != GlobalParameters.BodyParts.Head)
            {
                PoolManager.PoolsArray["_Items"].BirthGameObject("Needle", t.position, Quaternion.identity);
                ShowBlood(t, 100, true);
            }
            int h = sip.HeartDamage;
            int l = sip.LiverDamage;
            // The route softens one organ cost. For example, HeartDamage 5 and LiverDamage 3 on an
            // arm raise HeartBeat by 5 and lower LiverHealth by 2. Taken orally, the same item
            // raises HeartBeat by 3 and lowers LiverHealth by 3.
            if (bp == GlobalParameters.BodyParts.Head)
                h -= 2;
            else
                l -= 1;
            ControlPlayerManager.Instance.HeartBeat += h;
            ControlPlayerManager.Instance.LiverHealth -= l;
            ControlPlayerManager.Instance.BodyFat -= sip.DryImprove;
            // The integer overloads exclude the upper bound, so Intelligence drops by 0 or 1 and
            // Energy drops by 0 to 4.
            ControlPlayerManager.Instance.Intelligence -= Random.Range(0, 2);
            ControlPlayerManager.Instance.Energy -= Random.Range(0, 5);
            switch (bp)
            {
                case GlobalParameters.BodyParts.LeftArm1:
                    // MuscleImprove is scaled by 0.01. For example, 20 adds 0.2 to this part
                    // before the Mathf.Min cap.
                    ControlPlayerManager.Instance.LeftArm1Muscle += sip.MuscleImprove * 0.01f;
                    break;
                case GlobalParameters.BodyParts.LeftArm2:
                    ControlPlayerManager.Instance.LeftArm2Muscle += sip.MuscleImprove * 0.01f;
                    break;
                case GlobalParameters.BodyParts.RightArm1:
                    ControlPlayerManager.Instance.RightArm1Muscle += sip.MuscleImprove * 0.01f;
                    break;
                case GlobalParameters.BodyParts.RightArm2:
                    ControlPlayerManager.Instance.RightArm2Muscle += sip.MuscleImprove * 0.01f;
                    break;
                case GlobalParameters.BodyParts.Chest:
                    ControlPlayerManager.Instance.ChestMuscle += sip.MuscleImprove * 0.01f;
                    break;
                case GlobalParameters.BodyParts.LeftLeg1:
                    ControlPlayerManager.Instance.LeftLeg1Muscle += sip.MuscleImprove * 0.01f;
                    break;
                case GlobalParameters.BodyParts.LeftLeg2:
                    ControlPlayerManager.Instance.LeftLeg2Muscle += sip.MuscleImprove * 0.01f;
                    break;
                case GlobalParameters.BodyParts.RightLeg1:
                    ControlPlayerManager.Instance.RightLeg1Muscle += sip.MuscleImprove * 0.01f;
                    break;
                case GlobalParameters.BodyParts.RightLeg2:
                    ControlPlayerManager.Instance.RightLeg2Muscle += sip.MuscleImprove * 0.01f;
                    break;
                case GlobalParameters.BodyParts.Head:
                    // A head dose spreads half the per-part amount over two random parts. For
                    // example, 20 gives 0.1 to each. AddFullBodyMuscle starts its own tweens, so
                    // the head skip at the end still lets these parts move.
                    AddFullBodyMuscle(sip.MuscleImprove * 0.005f, 2);
                    break;
                default:
                    break;
            }
        }
        if (gip is FoodItemProperties fip)
        {
            switch (fip.CurFood)
            {
                case GlobalParameters.FoodType.Rice:
                    // Rice builds muscle only when PreDaysLeft is 1 or less, on
                    // GameManager.Instance.Player rather than on this actor.
                    if (ControlPlayerManager.Instance.PreDaysLeft <= 1)
                        GameManager.Instance.Player.AddFullBodyMuscle(0.05f, 1);

                    ControlPlayerManager.Instance.Energy += 5;
                    ControlPlayerManager.Instance.Intelligence -= 5;
                    break;
                case GlobalParameters.FoodType.CookBook:
                    ControlPlayerManager.Instance.BodyFat -= 2;
                    ControlPlayerManager.Instance.Energy += 2;
                    ControlPlayerManager.Instance.Intelligence += 2;
                    ControlPlayerManager.Instance.HeartBeat -= 5;
                    ControlPlayerManager.Instance.LiverHealth += 2;
                    break;
                case GlobalParameters.FoodType.Protein:
                    ControlPlayerManager.Instance.Energy += 10;
                    ControlPlayerManager.Instance.HeartBeat -= 10;
                    break;
                case GlobalParameters.FoodType.Egg:
                    GameManager.Instance.Player.AddFullBodyMuscle(0.05f, 1);
                    ControlPlayerManager.Instance.Energy += 5;
                    break;
                case GlobalParameters.FoodType.SunFlower:
                    // The integer overload gives 5 to 9.
                    ControlPlayerManager.Instance.LiverHealth += Random.Range(5, 10);
                    break;
                case GlobalParameters.FoodType.PigBrain:
                    ControlPlayerManager.Instance.Intelligence += Random.Range(5, 10);
                    break;
                default:
                    break;
            }
        }
        Animator.SetTrigger("Use");
        SoundManagerAddOne.Instance.PlaySound(CurHeroType.ToString());
        if (bp != GlobalParameters.BodyParts.Head)
            StartCoroutine(UpdateMuscle(bp));
    }

    /// <summary>
    /// Adds mi to each part whose index is picked and starts that part's tween. Indices 0 through 8
    /// map in order to LeftArm1, LeftArm2, RightArm1, RightArm2, Chest, LeftLeg1, LeftLeg2,
    /// RightLeg1 and RightLeg2. Which indices can come back, and how many, is up to
    /// GetRandomNumberNoRepeat.
    /// </summary>
    public void AddFullBodyMuscle(float mi, int num)
    {
        List<int> chosenParts = GlobalParameters.GetRandomNumberNoRepeat(0, 8, num);
        if (chosenParts.Contains(0))
        {
            ControlPlayerManager.Instance.LeftArm1Muscle += mi;
            StartCoroutine(UpdateMuscle(GlobalParameters.BodyParts.LeftArm1));
        }
        if (chosenParts.Contains(1))
        {
            ControlPlayerManager.Instance.LeftArm2Muscle += mi;
            StartCoroutine(UpdateMuscle(GlobalParameters.BodyParts.LeftArm2));
        }
        if (chosenParts.Contains(2))
        {
            ControlPlayerManager.Instance.RightArm1Muscle += mi;
            StartCoroutine(UpdateMuscle(GlobalParameters.BodyParts.RightArm1));
        }
        if (chosenParts.Contains(3))
        {
            ControlPlayerManager.Instance.RightArm2Muscle += mi;
            StartCoroutine(UpdateMuscle(GlobalParameters.BodyParts.RightArm2));
        }
        if (chosenParts.Contains(4))
        {
            ControlPlayerManager.Instance.ChestMuscle += mi;
            StartCoroutine(UpdateMuscle(GlobalParameters.BodyParts.Chest));
        }
        if (chosenParts.Contains(5))
        {
            ControlPlayerManager.Instance.LeftLeg1Muscle += mi;
            StartCoroutine(UpdateMuscle(GlobalParameters.BodyParts.LeftLeg1));
        }
        if (chosenParts.Contains(6))
        {
            ControlPlayerManager.Instance.LeftLeg2Muscle += mi;
            StartCoroutine(UpdateMuscle(GlobalParameters.BodyParts.LeftLeg2));
        }
        if (chosenParts.Contains(7))
        {
            ControlPlayerManager.Instance.RightLeg1Muscle += mi;
            StartCoroutine(UpdateMuscle(GlobalParameters.BodyParts.RightLeg1));
        }
        if (chosenParts.Contains(8))
        {
            ControlPlayerManager.Instance.RightLeg2Muscle += mi;
            StartCoroutine(UpdateMuscle(GlobalParameters.BodyParts.RightLeg2));
        }
    }
}
