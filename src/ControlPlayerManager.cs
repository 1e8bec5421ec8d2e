/*
 * Holds the player's training stats as a scene singleton and pushes each change straight to
 * UIManager's texts and sliders. The gold, fat, energy and intelligence setters clamp their
 * values. The heartbeat and liver setters end the run when a value leaves its limit. Setting
 * PreDaysLeft acts as the daily tick and applies income and recovery through the other setters.
 * Start seeds the stats through the setters, so UIManager.Instance must already exist by then.
 */
using UnityEngine;
using static GlobalParameters;

public class ControlPlayerManager : MonoBehaviour
{
    public static ControlPlayerManager Instance;
    /// <summary>
    /// Gold is clamped at 0, so spending more than the player holds leaves 0 instead of a debt.
    /// </summary>
    public int CurGold { get=>_CurGold; set { _CurGold = Mathf.Max(0, value); UIManager.Instance.GoldText.text = _CurGold.ToString(); } }
    public int PreDaysLeft
    {
        get => _PreDaysLeft; set
        {
            _PreDaysLeft = value;
            UIManager.Instance.TimeText.text = $"距离比赛还剩<color=#E70000>{_PreDaysLeft}</color>天";
            // Daily gold is 100 plus one percent of current gold, with integer division, so 3000
            // gold gains 130.
            CurGold += 100+_CurGold/100;
            Intelligence += 2;
            // Random.Range with int arguments excludes the upper bound, so the daily energy gain
            // is 0 to 9 before the cap of 100.
            Energy += Random.Range(0, 10);
            // A heartbeat above 60 falls halfway back toward 60 each day, so 140 becomes 100;
            // integer division rounds the drop down, so 61 stays 61.
            if (HeartBeat>60)HeartBeat -=(HeartBeat-60)/2;
            // Positive liver health regains a quarter of itself, capped at 100, so 40 becomes 50;
            // at 0 or below it does not recover.
            if (LiverHealth >0) LiverHealth = Mathf.Min(LiverHealth +LiverHealth/4,100);
            // This check runs after the random energy gain, so a day that lifts energy above 30
            // avoids the penalty.
            if (Energy <= 30) GameManager.Instance.Player.AddFullBodyMuscle(-0.05f, 1);
        }
    }
    /// <summary>
    /// Above 260 BPM the player dies and the end panel opens, fading to black after 3 seconds.
    /// </summary>
    public int HeartBeat { get => _HeartBeat; set { _HeartBeat = value; UIManager.Instance.HeartText.text = _HeartBeat.ToString()+"BPM";if (_HeartBeat>260) {GameManager.Instance.Player.IsDead = true; UIManager.Instance.ShowEndPanel(3); } } }
    /// <summary>
    /// Only a strictly negative value kills; exactly 0 is survivable but stops the daily liver
    /// recovery.
    /// </summary>
    public int LiverHealth { get => _LiverHealth; set { _LiverHealth = value; UIManager.Instance.LiverText.text = _LiverHealth.ToString()+"%"; if (_LiverHealth < 0) { GameManager.Instance.Player.IsDead = true; UIManager.Instance.ShowEndPanel(3); } } }
    public float ChestDry { get => _ChestDry; set => _ChestDry = value; }
    public float BellyDry { get => _BellyDry; set => _BellyDry = value; }
    public float LeftArmDry { get => _LeftArmDry; set => _LeftArmDry = value; }
    public float RightArmDry { get => _RightArmDry; set => _RightArmDry = value; }
    public float LeftLegDry { get => _LeftLegDry; set => _LeftLegDry = value; }
    public float RightLegDry { get => _RightLegDry; set => _RightLegDry = value; }
    public float ChestMuscle { get => _ChestMuscle; set => _ChestMuscle = value; }
    public float LeftArm1Muscle { get => _LeftArm1Muscle; set => _LeftArm1Muscle = value; }
    public float LeftArm2Muscle { get => _LeftArm2Muscle; set => _LeftArm2Muscle = value; }
    public float RightArm1Muscle { get => _RightArm1Muscle; set => _RightArm1Muscle = value; }
    public float RightArm2Muscle { get => _RightArm2Muscle; set => _RightArm2Muscle = value; }
    public float LeftLeg1Muscle { get => _LeftLeg1Muscle; set => _LeftLeg1Muscle = value; }
    public float LeftLeg2Muscle { get => _LeftLeg2Muscle; set => _LeftLeg2Muscle = value; }
    public float RightLeg1Muscle { get => _RightLeg1Muscle; set => _RightLeg1Muscle = value; }
    public float RightLeg2Muscle { get => _RightLeg2Muscle; set => _RightLeg2Muscle = value; }
    /// <summary>
    /// Fat is clamped to 0 to 100 and then shown on the slider as a fraction, so 45 shows as 0.45.
    /// </summary>
    public float BodyFat { get => _BodyFat; set { _BodyFat = Mathf.Min(Mathf.Max(0, value), 100); UIManager.Instance.FatSlider.value = _BodyFat/100; UIManager.Instance.FatText.text = _BodyFat.ToString()+"%";} }//[0,100]
    public int Intelligence { get => _Intelligence; set { _Intelligence = Mathf.Min(Mathf.Max(0, value), 200); UIManager.Instance.IntSlider.value = _Intelligence/200f; UIManager.Instance.IntText.text = _Intelligence.ToString()+"/200"; } }//[0,200]
    /// <summary>
    /// At 30 or below the energy image turns red, the same threshold the daily tick uses for its
    /// penalty.
    /// </summary>
    public int Energy { get => _Energy; set { _Energy = Mathf.Min(Mathf.Max(0, value), 100); UIManager.Instance.EnergySlider.value = _Energy / 100f; UIManager.Instance.EnergyText.text = _Energy.ToString()+"/100"; UIManager.Instance.EnergyImage.color= _Energy <= 30?Color.red:Color.green; } }//[0,100]
    public int CurEnemyIndex { get => _CurEnemyIndex; set => _CurEnemyIndex = value; }

    private int _PreDaysLeft;
    private int _HeartBeat;
    private int _LiverHealth;
    private float _BodyFat;
    private int _Intelligence;
    private int _Energy;
    private float _ChestMuscle, _LeftArm1Muscle, _LeftArm2Muscle, _RightArm1Muscle, _RightArm2Muscle, _LeftLeg1Muscle, _LeftLeg2Muscle, _RightLeg1Muscle, _RightLeg2Muscle;
    private float _ChestDry, _BellyDry, _LeftArmDry, _RightArmDry, _LeftLegDry, _RightLegDry;
    private int _CurEnemyIndex;
    private int _CurGold;

    private void Awake()
    {
        Instance = this;
    }

    private void Start()
    {
        InitData();
    }
    private void InitData()
    {
        // PreDaysLeft is set first, so its daily changes to gold, intelligence and energy are
        // overwritten by the assignments below.
        PreDaysLeft = GapDays;
        HeartBeat = 60;
        LiverHealth = 100;
        CurGold = 3000;
        BodyFat = 45;
        Intelligence = 90;
        Energy = 50;

        CurEnemyIndex = 0;
    }

    /// <summary>
    /// Maps a body part to its muscle value; Head and any part without a case give 0.
    /// </summary>
    public float GetBodyMuscle(BodyParts bp)
    {
        switch (bp)
        {
            case BodyParts.LeftArm1:
                return LeftArm1Muscle;
            case BodyParts.LeftArm2:
                return LeftArm2Muscle;
            case BodyParts.RightArm1:
                return RightArm1Muscle;
            case BodyParts.RightArm2:
                return RightArm2Muscle;
            case BodyParts.Chest:
                return ChestMuscle;
            case BodyParts.LeftLeg1:
                return LeftLeg1Muscle;
            case BodyParts.LeftLeg2:
                return LeftLeg2Muscle;
            case BodyParts.RightLeg1:
                return RightLeg1Muscle;
            case BodyParts.RightLeg2:
                return RightLeg2Muscle;
            case BodyParts.Head:
            default:
                return 0;
        }
    }
}
