/*
 * Holds scene UI references behind a static Instance and animates the status displays every frame.
 * Update pulses the heart image at a speed taken from HeartBeat and fills the liver mask from
 * LiverHealth. SelectedPart's setter writes the chosen body part's name and muscle amount into a
 * label. ShowEndPanel puts the player into a dead state and passes a delay to EndPanel before
 * activating it. ShowShopMask shows a mask for a randomised time.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIManager : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake; other classes reach the UI through it.
    /// </summary>
    public static UIManager Instance;
    public Transform UICanvasTrans;
    public Camera UICamera;

    public GameObject ShopPanel; 
    public GameObject TextPanel; 
    public GameObject BattlePanel; 
    public GameObject EndGamePanel; 

    public Transform ShopBG;
    public Transform BattleBG;
    private bool _IsBGMoving;
    private Vector3 OriBattleBGPos;

    public GameObject ShopMask;

    public TextMeshProUGUI TimeText;

    // 游戏数据显示
    public TextMeshProUGUI GoldText;
    public TextMeshProUGUI LiverText;
    public TextMeshProUGUI HeartText;
    public Image LiverMask;

    public Image HeartImage;
    private float timer = 0;
    private float scaleFactor = 1.1f; // 最大的缩放比例
    private Vector3 originalScale;

    public TextMeshProUGUI SelectedOrganText;

    private GlobalParameters.BodyParts _SelectedPart;

    public GlobalParameters.BodyParts SelectedPart
    {
        get
        {
            return _SelectedPart;
        }
        set
        {
            _SelectedPart = value;
            // Belly clears the label, Head shows only its name, and other parts add a muscle line.
            // BodyPartsCN needs an entry for each part shown.
            if (SelectedPart == GlobalParameters.BodyParts.Belly)
            {
                SelectedOrganText.text = "";
            }
            else
            {
                // The muscle value is read once, at assignment. The label does not follow later
                // changes until SelectedPart is set again.
                SelectedOrganText.text = GlobalParameters.BodyPartsCN[SelectedPart] + (_SelectedPart == GlobalParameters.BodyParts.Head ? "" : ("\n肌肉量:" + ControlPlayerManager.Instance.GetBodyMuscle(_SelectedPart)));

            }
        }
    }

    public TextMeshProUGUI IntText;
    public TextMeshProUGUI FatText;
    public Slider IntSlider;
    public Slider FatSlider;

    public TextMeshProUGUI EnergyText;
    public Slider EnergySlider;
    public Image EnergyImage;

    private void Awake()
    {
        Instance = this;
        OriBattleBGPos = BattleBG.transform.position;
        originalScale = HeartImage.transform.localScale;
    }

    private void Update()
    {
        // The timer advances HeartBeat * 0.1 radians per second. HeartBeat 60 gives 6 rad/s, about
        // one pulse every 2π / 6 ≈ 1.05 s.
        timer += Time.deltaTime * (ControlPlayerManager.Instance.HeartBeat * 0.1f); // 调整速度

        float scale = Mathf.Sin(timer) * (scaleFactor - 1) + 1; // 在 2-scaleFactor 与 scaleFactor 之间慢慢变化
        HeartImage.transform.localScale = originalScale * scale;

        // LiverHealth 75 gives a fill of 0.25, so the mask covers more as health drops.
        LiverMask.fillAmount = 1 - ControlPlayerManager.Instance.LiverHealth * 0.01f;
    }

    public void MovingBattleBG(bool isEnemy = false)
    {

    }

    public IEnumerator ShowShopMask(float time)
    {
        ShopMask.SetActive(true);
        // The time is randomised within 20% either way: time 2 gives 1.6 to 2.4 s. Callers must
        // run this through StartCoroutine.
        yield return new WaitForSeconds(Random.Range(time * 0.8f, time * 1.2f));
        ShopMask.SetActive(false);
    }

    public void ShowEndPanel(float t = 0)
    {
        GameManager.Instance.Player.Animator.SetBool("IsDead", true);
        GameManager.Instance.Player.ShowBlood(GameManager.Instance.Player.transform, 1000, true);
        // DelayTime is set before SetActive because EndPanel's OnEnable reads it right away to
        // start the fade.
        EndGamePanel.GetComponent<EndPanel>().DelayTime = t;    
        Instance.EndGamePanel.SetActive(true);
    }
}
