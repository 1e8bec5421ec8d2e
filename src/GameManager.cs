/*
 * Drives the match loop: Start stocks the shop and loads the player and first rival, InitGame
 * counts down days until InitGameProcess starts a battle, and EndGameProcess hides the rival and
 * returns to the shop. Rivals follow the Heroes order indexed by
 * ControlPlayerManager.CurEnemyIndex, and are random once that index passes the end. Buy, InitShop
 * and RefreshShop share _ItemsList, the unbought shop stock, while gold lives in
 * ControlPlayerManager. Other scripts reach the scene instance through the static Instance set in
 * Awake.
 */
using System.Collections;
using System.Collections.Generic;
using GarsaLin.GridInventorySystem;
using DG.Tweening;
using Kernal;
using TMPro;
using UnityEngine;
using static GlobalParameters;

public class GameManager : MonoBehaviour
{
    public static GameManager Instance;

    //食物库存管理
    [SerializeField]
    private GridInventory _inventory;
    [SerializeField]
    private GridInventoryItem[] _itemPrefabs;
    [SerializeField]
    private Transform PlayerBirthPoint;
    [SerializeField]
    private Transform EnemyBirthPoint;
    //是否在战斗
    private bool _IsBattle;

    //自动延时出生(需要出生物体初始数量)
    [SerializeField]
    private int _addOnStartCount = 9;
    /// <summary>
    /// Shop items placed by InitShop and not yet bought; Buy drops an item from here when paying,
    /// and InitShop clears whatever is left.
    /// </summary>
    private List<GridInventoryItem> _ItemsList = new List<GridInventoryItem>();


    //Ai队伍组建
    private HeroType[] Heroes = new HeroType[]{HeroType.SPEED,
        HeroType.CR, HeroType.GJL, HeroType.DLW
        , HeroType.KLS, HeroType.LN} ;
    private List<EquipType> Equips = new List<EquipType>() { };

    //获取当前英雄
    private ControlActor _Player;
    public ControlActor Player { get => _Player; set => _Player = value; }

    private ControlActor _Enemy;
    public ControlActor Enemy { get => _Enemy; set => _Enemy = value; }
    private int _CurView;
    public int CurView { get => _CurView; set => _CurView = value; }
    public bool IsBattle { get => _IsBattle; set => _IsBattle = value; }


    private void Awake()
    {
        Instance = this;
    }
    // Start is called before the first frame update
    void Start()
    {

        UIManager.Instance.GoldText.text = ControlPlayerManager.Instance.CurGold.ToString();
        InitShop();
        InitHero();
    }


    #region 英雄相关
    private void InitHero()
    {
        // The player is loaded under PlayerBirthPoint before GetCurHero runs, because GetCurHero
        // writes Player.CurTarget.
        Player = ResourcesManager.GetInstance().LoadAsset("Prefabs/AN", true, PlayerBirthPoint.transform.position, Quaternion.identity, PlayerBirthPoint).GetComponent<ControlActor>();

        // GetCurHero sets up the enemy it loads and points the two at each other. The enemy stays
        // hidden until a battle starts.
        GetCurHero();
        Enemy.gameObject.SetActive(false);


        //设置属性
        Player.IsPlayer = true;
        Player.transform.position += Player.PositionFix;
    }
    #endregion

    //开始游戏流程
    public void InitGame()
    {
        //开始计算游戏数值
        ControlPlayerManager.Instance.PreDaysLeft -= 1;
        //时间还未到 商店打开
        if (ControlPlayerManager.Instance.PreDaysLeft > 0)
        {
            UIManager.Instance.ShopMask.SetActive(true);
            StartCoroutine(UIManager.Instance.ShowShopMask(1f));
        }
        //时间到了 开始战斗
        else
        {
            // Battle starts once PreDaysLeft reaches 0. With GapDays = 3, the third InitGame
            // after a battle brings it to 0.
            StartCoroutine(InitGameProcess());
        }
    }

    //获取角色
    public void GetCurHero()
    {
        if (Enemy != null)
        {
            // The current enemy is kept only when the index is within Heroes and its type matches.
            // After the SPEED fight, EndGameProcess moves the index from 0 to 1, so the SPEED
            // actor is destroyed and CR is loaded. Past the end of the list, every call replaces
            // the enemy.
            if (ControlPlayerManager.Instance.CurEnemyIndex >= Heroes.Length || Enemy.CurHeroType != Heroes[ControlPlayerManager.Instance.CurEnemyIndex])
            {
                Destroy(Enemy.gameObject);
            }
            else
            {
                return;
            }
        }
        // Random.Range with ints excludes the upper bound, so the random pick covers indices 0 to
        // 5, any of the six heroes.
        if (ControlPlayerManager.Instance.CurEnemyIndex < Heroes.Length)
            Enemy = ResourcesManager.GetInstance().LoadAsset("Prefabs/" + Heroes[ControlPlayerManager.Instance.CurEnemyIndex].ToString(), true, EnemyBirthPoint.transform.position, Quaternion.identity, EnemyBirthPoint).GetComponent<ControlActor>();
        else
            Enemy = ResourcesManager.GetInstance().LoadAsset("Prefabs/" + Heroes[Random.Range(0, Heroes.Length)].ToString(), true, EnemyBirthPoint.transform.position, Quaternion.identity, EnemyBirthPoint).GetComponent<ControlActor>();

        // Each newly loaded enemy is set up here, so a later rival is placed, turned and targeted
        // as the first one was.
        Enemy.IsPlayer = false;
        Enemy.transform.position += Enemy.PositionFix;

        Player.CurTarget = Enemy;
        Enemy.CurTarget = Player;
        // Sets an absolute rotation of 180 degrees about Y, replacing the Quaternion.identity used
        // at spawn.
        Enemy.transform.rotation = Quaternion.Euler(0, 180, 0);
    }

    //开始流程主题
    IEnumerator InitGameProcess()
    {
        // The view resets to 0 for each battle, and the shop background slides to x -51 over 1.5
        // seconds.
        CurView = 0;
        UIManager.Instance.TextPanel.gameObject.SetActive(false);
        UIManager.Instance.ShopPanel.gameObject.SetActive(false);
        UIManager.Instance.BattlePanel.gameObject.SetActive(true);
        UIManager.Instance.ShopBG.DOMoveX(-51, 1.5f, false).SetEase(Ease.InSine);
        ///为敌人装载身体
        GetCurHero();
        // The enemy stays hidden for one second while the slide plays, then both actors start
        // combat with IsBattle already true.
        Enemy.gameObject.SetActive(false);

        yield return new WaitForSeconds(1);

        Enemy.gameObject.SetActive(true);

        IsBattle = true;
        //战斗状态下 算实际攻速 开启战斗逻辑
        Player.StartCombat(false);
        Enemy.StartCombat(true);

    }
    public IEnumerator EndGameProcess()
    {
        IsBattle = false;
        // Advancing the index here makes the next GetCurHero replace this rival with the next one
        // in Heroes.
        ControlPlayerManager.Instance.CurEnemyIndex += 1;
        Player.StopCoroutine("StartCombat");
        Enemy.StopCoroutine("StartCombat");

        Enemy.gameObject.SetActive(false);
        UIManager.Instance.BattlePanel.gameObject.SetActive(false);
        ControlPlayerManager.Instance.PreDaysLeft = GlobalParameters.GapDays;
        UIManager.Instance.ShopBG.DOMoveX(0, 1.5f, false).SetEase(Ease.InSine);
        // The text and shop panels come back 0.6 seconds into the 1.5-second slide back to x 0.
        yield return new WaitForSeconds(0.6f);
        UIManager.Instance.TextPanel.gameObject.SetActive(true);
        UIManager.Instance.ShopPanel.gameObject.SetActive(true);

    }
    #region 商店相关
    /// <summary>
    /// 购买
    /// </summary>
    public void Buy(GridInventory invent, GridInventoryItem item, Vector2Int vi)
    {
        // Only stock still listed in _ItemsList is paid for. It leaves the list first, so handling
        // a bought item again charges nothing. With too little gold, the item is removed from the
        // inventory and no gold is taken.
        if (_ItemsList.Contains(item))
        {
            _ItemsList.Remove(item);
            if (ControlPlayerManager.Instance.CurGold < item.CurGridItemData.Price)
            {
                GridInventory.Remove(item, true);
                return;
            }
            ControlPlayerManager.Instance.CurGold -= item.price;
        }
    }
    /// <summary>
    /// 刷新
    /// </summary>
    public void RefreshShop()
    {
        // A restock costs a flat 20 gold; short of it, nothing is charged and the stock stays.
        if (ControlPlayerManager.Instance.CurGold < 20)
        {
            return;
        }
        ControlPlayerManager.Instance.CurGold -= 20;
        InitShop();
    }
    /// <summary>
    /// 商店初始化
    /// </summary>
    public void InitShop()
    {

        // If any of these is missing or the count is not positive, nothing changes and the old
        // stock stays.
        if (_inventory != null && _itemPrefabs != null && _itemPrefabs.Length > 0 && _addOnStartCount > 0)
        {
            //超出的都销毁
            for (int i = 0; i < _ItemsList.Count; i++)
            {
                GridInventory.Remove(_ItemsList[i], true);
            }
            _ItemsList.Clear();

            //加入后在判断是否可放 可以就成功 不可以删除
            for (int i = _addOnStartCount; i > 0; i--)
            {
                int randomIndex = Random.Range(0, _itemPrefabs.Length);


                GridInventoryItem newItem = Instantiate(_itemPrefabs[randomIndex]);
                newItem.transform.position = _inventory.transform.position;
                // Random.Range with ints excludes the upper bound, so the stack size runs from 1
                // to maxStack inclusive.
                newItem.SetAmount(Random.Range(1, newItem.maxStack + 1));

                // An item that finds no room is destroyed, so with the default count of 9 the shop
                // can end up holding fewer than 9.
                if (!GridInventory.Add(_inventory, newItem, true))
                {
                    Destroy(newItem.gameObject);
                }
                //或者能申请到位置 就加入数组
                else
                {
                    _ItemsList.Add(newItem);
                }
            }
        }

    }
    public void QuitGame()
    {
        Application.Quit();
    }
    #endregion
    public void ToggleView()
    {
        // Cycles 0, 1, 2, then back to 0; any value of 2 or more returns to 0.
        CurView = CurView >= 2 ? 0 : CurView + 1;
    }

}
