/*
 * Tests that drive the game scene built by GameScene through a Session, feeding it the same text
 * commands the program reads (click, drag, hover, wait) and then checking the UI texts, the player
 * manager's stats, the grid and the scene objects. Every test must call StartGame first, because
 * the session, the output writer and the log hook are only created there. Cell, Place and At find
 * or put items in the shop grid. Floats, Bleeds, NeedleOut and Muscles observe what a command left
 * behind. The flow tests come first, then rule tests that pin exact numbers.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using GarsaLin.GridInventorySystem;
using Kernal;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static GlobalParameters;

/// <summary>
/// The game in the scene that Play builds, driven through Session's commands as the program runs
/// them, then the rules its flows rest on. The seeded stock (Random seed 1) holds
/// Winstrol at 0,0, HGH at 2,0, CookBook at 3,0, Anavar x3 at 4,0, Dianabol x2 at 5,0,
/// Testosterone at 0,1, Trenbolone at 4,1 and Protein at 1,2; cells 1,1, 3,2, 0,3 and 3,3-5,3 are free.
/// </summary>
public class GameTests : SceneTest
{
    /// <summary>
    /// Null until StartGame runs, so Do and Cell need StartGame to have been called first in the
    /// same test.
    /// </summary>
    Session _S;
    /// <summary>
    /// Collects everything the session prints; the contest tests search it for the aim and
    /// pose-selector reports.
    /// </summary>
    StringWriter _Out;

    /// <summary>
    /// These shortcuts read the singletons on every use, so after a rebuild or scene reset they
    /// point at the current objects rather than cached ones.
    /// </summary>
    static ControlPlayerManager Pm => ControlPlayerManager.Instance;
    static UIManager Ui => UIManager.Instance;
    static GameManager Gm => GameManager.Instance;
    static ControlActor Player => GameManager.Instance.Player;
    static BattlePanel Battle => BattlePanel.Instance;
    static GridInventory Shop => GameScene.Shop;

    // The game as the program starts it; what the game logs stays in Logged, what it prints in _Out.
    void StartGame()
    {
        GameScene.Build();
        _Out = new StringWriter();
        _S = new Session(_Out);
        // Log lines are appended to Logged, so the sound test clears it before checking that only
        // its own entry appears.
        Host.Log = Logged.Add;
        _S.Start();
    }

    void Do(params string[] lines)
    {
        foreach (string line in lines)
        {
            // Lines run strictly in the given order, so "click Add", "click Confirm" acts on the
            // selector that an earlier drag opened.
            _S.Execute(line);
        }
    }

    // The cell of a stocked item of that id, or of one placed by the grid's own first fit (such
    // an item is not the shop's stock, so Buy charges nothing for it).
    string Cell(string id)
    {
        string cell = _S.CellOf(id);
        if (cell == null)
        {
            // Passing x below zero makes Place use the grid's coordinate-free Add, so the item
            // lands in the first free spot.
            Place(id, -1, -1);
            cell = _S.CellOf(id);
        }
        return cell;
    }

    static GridInventoryItem Place(string id, int x, int y, int amount = 1)
    {
        // First throws if no prefab carries that id, so a misspelt id fails the test here.
        GridInventoryItem item = UnityEngine.Object.Instantiate(GameScene.ItemPrefabs.First(p => p.id == id));
        // The amount is set before adding, which is how the stacking test starts with stacks of 2
        // and 3 eggs.
        item.SetAmount(amount);
        // Assert.True fails the test whenever the grid refuses the item, for example because the
        // requested cell is taken.
        Assert.True(x < 0 ? GridInventory.Add(Shop, item, true) : GridInventory.Add(Shop, item, x, y, true, GridInventoryItem.Rotation.Normal));
        return item;
    }

    static GridInventoryItem At(int x, int y) => GridInventory.GetItemOnCoordinates(Shop, new Vector2Int(x, y));

    // Float texts out now over that actor (they rise within 1.5 units of it).
    static int Floats(ControlActor over, string text) => UnityEngine.Object.FindObjectsByType<TextMeshPro>(FindObjectsSortMode.None)
        .Count(t => t.text == text && Mathf.Abs(t.transform.position.x - over.transform.position.x) < 2f);

    /// <summary>
    /// Each injection adds one such effect to the player and a death adds one, which is how the
    /// tests tell the two apart.
    /// </summary>
    static ParticleSystem[] Bleeds(ControlActor a) => a.GetComponentsInChildren<ParticleSystem>().Where(p => p.name.StartsWith("EnemyBleed")).ToArray();

    /// <summary>
    /// True once an injection has spawned the needle; a drag by mouth or a refused drag leaves it
    /// false.
    /// </summary>
    static bool NeedleOut => UnityEngine.Object.FindObjectsByType<AutoRecover>(FindObjectsSortMode.None).Any(a => a.name.StartsWith("Needle"));

    /// <summary>
    /// One value per BodyParts member, in enum order, so two snapshots can be compared part by part
    /// or summed.
    /// </summary>
    static float[] Muscles => Enum.GetValues<BodyParts>().Select(bp => Pm.GetBodyMuscle(bp)).ToArray();

    /// <summary>
    /// Looks the child up by name under the battle panel; renaming that object breaks every caller.
    /// </summary>
    static TMP_Text BattleText(string name) => Battle.transform.Find(name).GetComponent<TMP_Text>();

    static Button ActionButton => Battle.transform.Find("Action").GetComponent<Button>();

    // PlaySound, PlayMusic and StopMusicAndSound are internal to the game's assembly.
    static void Sound(string method, params object[] args) => typeof(SoundManagerAddOne)
        .GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(SoundManagerAddOne.Instance, args);

    // Three days on: the contest opens (the rival shows 1 s later).
    void ToContest() => Do("click NextDay", "click NextDay", "click NextDay");

    /* The flows */

    [Fact]
    public void StartShowsTheStatsTheStockAndThePlayerWithTheRivalHidden()
    {
        StartGame();
        // The stats read current over maximum for intelligence (90/200) and energy (50/100).
        Assert.Equal(new[] { "3000", "60BPM", "100%", "45%", "90/200", "50/100" },
            new[] { Ui.GoldText.text, Ui.HeartText.text, Ui.LiverText.text, Ui.FatText.text, Ui.IntText.text, Ui.EnergyText.text });
        // The days-left number sits between markup tags in TimeText, so matching ">3<" isolates
        // it.
        Assert.Contains(">3<", Ui.TimeText.text);
        // Energy 50 of 100 stands at half the bar; intelligence 90 of 200 below half.
        Assert.Equal((0.5f, 0.45f), (Ui.EnergySlider.value, Ui.IntSlider.value));
        Assert.InRange(Shop.items.Values.Count(i => i != null), 1, 9);
        Assert.Equal(HeroType.AN, Player.CurHeroType);
        Assert.True(Player.IsPlayer && Player.gameObject.activeInHierarchy);
        // The player stands at the birth point shifted by its own PositionFix offset.
        Assert.Equal(Gm.transform.Find("PlayerBirthPoint").position + Player.PositionFix, Player.transform.position);
        Assert.Equal(HeroType.SPEED, Gm.Enemy.CurHeroType);
        // The rival exists from the start but stays inactive until the contest opens.
        Assert.False(Gm.Enemy.gameObject.activeSelf);
    }

    [Fact]
    public void RefreshCharges20AndReplacesTheStock()
    {
        StartGame();
        GridInventoryItem[] before = Shop.items.Values.Where(i => i != null).ToArray();
        Do("click Refresh");
        // Refresh costs 20: 3000 - 20 = 2980.
        Assert.Equal(2980, Pm.CurGold);
        Assert.Equal("2980", Ui.GoldText.text);
        // Unity's == reports destroyed objects as null, so this proves every old item was
        // destroyed, not merely moved off the grid.
        Assert.All(before, i => Assert.True(i == null));
        Assert.Contains(Shop.items.Values, i => i != null);
    }

    [Fact]
    public void HoverShowsNameDescriptionSideEffectsRouteAndPrice()
    {
        StartGame();
        string cell = Cell("Testosterone");
        // Cell runs first because it may place the item, and the item must exist before its data
        // can be read.
        var data = (SteroidItemProperties)Shop.items.Values.First(i => i != null && i.id == "Testosterone").CurGridItemData;
        Do("hover " + cell);
        Assert.True(GameScene.HoverBox.activeInHierarchy);
        string text = GameScene.HoverBox.GetComponentInChildren<TMP_Text>().text;
        // Testosterone goes in by injection, so the hover text must carry the Inject route name
        // along with its price.
        foreach (string part in new[] { data.CNName, data.Description, data.NegDescription, GetInTypeCN(InType.Inject), data.Price.ToString() })
        {
            Assert.Contains(part, text);
        }
    }

    [Fact]
    public void WhileDraggingTheOrganTextNamesThePartUnderThePointer()
    {
        StartGame();
        string[] c = Cell("Testosterone").Split(',');
        _S.TryPartScreenPoint("Chest", out Vector2 chest);
        _S.TryPartScreenPoint("Head", out Vector2 head);
        // As the drag command moves the pointer, but stopping on the way.
        void PointAt(Vector2 p)
        {
            Input.SetMousePosition(p);
            Host.Run(0.3f);
        }
        // The press must start on the item's own cell for the drag to pick it up.
        PointAt(_S.CellScreenPoint(int.Parse(c[0]), int.Parse(c[1])));
        Input.SetMouseButton(0, true);
        // One frame with the button held lets the game register the drag before the pointer moves.
        Host.Frame();
        PointAt(chest);
        // Over a part that holds muscle the text adds a second line with its muscle amount; over
        // the head it shows the name alone.
        Assert.Equal(BodyPartsCN[BodyParts.Chest] + "\n肌肉量:" + Pm.ChestMuscle, Ui.SelectedOrganText.text);
        PointAt(head);
        Assert.Equal(BodyPartsCN[BodyParts.Head], Ui.SelectedOrganText.text);
        // A point away from the body clears the text to empty.
        PointAt(new Vector2(960, 1000));
        Assert.Equal("", Ui.SelectedOrganText.text);
        Input.SetMouseButton(0, false);
        Host.Run(0.5f);
    }

    [Fact]
    public void InjectingASteroidChangesTheStatsGrowsThePartAndChargesIt()
    {
        StartGame();
        // The first day's muscle loss may still be growing a part back.
        Do("wait 1");
        Transform chestNode = Player.transform.Find("Chest");
        float chest = Pm.ChestMuscle, chestX = chestNode.position.x;
        int intelligence = Pm.Intelligence, energy = Pm.Energy;
        // Dragging onto the chest injects Testosterone there.
        Do("drag " + Cell("Testosterone") + " Chest");
        Assert.True(NeedleOut);
        Assert.Single(Bleeds(Player));
        // Testosterone moves heart 60 to 75, liver 100 to 93 and body fat 45 to 43.
        Assert.Equal((75, 93, 43f), (Pm.HeartBeat, Pm.LiverHealth, Pm.BodyFat));
        Assert.InRange(Pm.Intelligence, intelligence - 1, intelligence);
        Assert.InRange(Pm.Energy, energy - 4, energy);
        Assert.Equal(chest + 0.2f, Pm.ChestMuscle, 4);
        // Testosterone costs 300: 3000 - 300 = 2700.
        Assert.Equal(2700, Pm.CurGold);
        Assert.Null(_S.CellOf("Testosterone"));
        Do("wait 1");
        // Within a second of the injection the chest node has shifted 0.24 units along x.
        Assert.Equal(chestX + 0.24f, chestNode.position.x, 3);
    }

    [Fact]
    public void FoodOnTheHeadGivesItsEffectsAndIsCharged()
    {
        StartGame();
        Do("drag " + Cell("CookBook") + " Head");
        // CookBook takes fat 45 to 43, energy 50 to 52, intelligence 90 to 92, heart 60 to 55 and
        // liver 100 to 102, so food can raise the liver above 100.
        Assert.Equal((43f, 52, 92, 55, 102), (Pm.BodyFat, Pm.Energy, Pm.Intelligence, Pm.HeartBeat, Pm.LiverHealth));
        Assert.Equal(2900, Pm.CurGold);
        Assert.Null(_S.CellOf("CookBook"));
    }

    [Fact]
    public void DragMovesAnItemToAFreeCellAndTurnsIt()
    {
        StartGame();
        Assert.Null(At(5, 3));
        GridInventoryItem item = At(0, 1);
        // Dianabol at 5,0 is moved into the free cell 5,3.
        Do("drag 5,0 5,3");
        Assert.Equal("5,3", _S.CellOf("Dianabol"));
        Assert.Null(At(5, 0));
        // Rotated, Testosterone becomes 2 wide and 1 tall, so it needs 3,3 and 4,3, which stay
        // free after Dianabol took 5,3.
        Do("drag 0,1 3,3 rotate");
        Assert.Equal(GridInventoryItem.Rotation.Rotated, item.rotation);
        Assert.Equal((2, 1), (item.width, item.height));
        Assert.Same(item, At(3, 3));
        Assert.Null(At(0, 1));
    }

    [Fact]
    public void NextDayPaysRaisesIntelligenceAndEnergyAndMasksTheShop()
    {
        StartGame();
        int energy = Pm.Energy;
        Do("click NextDay");
        Assert.Equal(2, Pm.PreDaysLeft);
        Assert.Contains(">2<", Ui.TimeText.text);
        // Income is 100 plus 1% of gold: 3000 + 100 + 30 = 3130.
        Assert.Equal(3130, Pm.CurGold);
        Assert.Equal(92, Pm.Intelligence);
        // Energy rises by a random 0 to 9 each day.
        Assert.InRange(Pm.Energy, energy, energy + 9);
        // The mask covers the shop during the day change and is gone by 1.2 s.
        Assert.True(Ui.ShopMask.activeSelf);
        Do("wait 1.2");
        Assert.False(Ui.ShopMask.activeSelf);
        Assert.False(Ui.BattlePanel.activeSelf);
    }

    [Fact]
    public void ContestAsksAPoseActionStopsTheAimThenJudges_TheRivalPoses()
    {
        StartGame();
        // After three days the contest opens instead of the shop.
        ToContest();
        Assert.True(Ui.BattlePanel.activeSelf);
        Assert.False(Ui.ShopPanel.activeSelf || Ui.TextPanel.activeSelf);
        Assert.Equal(ActionTypeCN[Battle.CurAction], BattleText("ActionNameText").text);
        Assert.True(GameScene.Aim.IsMove);
        // The report shows where the arrow is while it moves, and the pose the selector highlights.
        Do("wait 1");
        Assert.Matches(@"aim: moving at 0\.\d\d", _Out.ToString());
        Assert.True(Gm.IsBattle && Gm.Enemy.gameObject.activeSelf);
        // One second into the contest the countdown reads 58.
        Assert.Equal("58", BattleText("CountDownText").text);
        // The first click stops the aim and starts the pose selector cycling; the second stops the
        // selector and judges.
        Do("click Action");
        Assert.False(GameScene.Aim.IsMove);
        Assert.True(GameScene.Poses.IsRandom);
        Assert.Contains("pose selector: cycling at " + (ActionType)GameScene.Poses.CurIndex, _Out.ToString());
        Do("click Action");
        Assert.False(GameScene.Poses.IsRandom);
        // The button stays disabled until the next round opens.
        Assert.False(ActionButton.interactable);
        Assert.Equal(1, Floats(Player, "SUCCESS") + Floats(Player, "FAILED"));
        // The rival poses 3 to 5 s after it shows.
        bool posed = false;
        // Runs at most 300 frames and stops as soon as either verdict floats over the rival.
        for (int i = 0; i < 5 * 60 && !posed; i++)
        {
            Host.Frame();
            posed = Floats(Gm.Enemy, "SUCCESS") + Floats(Gm.Enemy, "FAILED") > 0;
        }
        Assert.True(posed);
    }

    [Fact]
    public void WinningTheContestReturnsToTheShopForTheNextRival()
    {
        StartGame();
        ToContest();
        Do("wait 59");
        // Near the end the player is forced 1000 points ahead, so the contest ends in a win.
        Battle.PlayerPoint = Battle.EnemyPoint + 1000;
        Do("wait 1");
        Assert.False(Gm.IsBattle || Ui.BattlePanel.activeSelf || Gm.Enemy.gameObject.activeSelf);
        // Winning resets the days to 3 and moves on to rival index 1.
        Assert.Equal((3, 1), (Pm.PreDaysLeft, Pm.CurEnemyIndex));
        Do("wait 1.5");
        Assert.True(Ui.ShopPanel.activeSelf && Ui.TextPanel.activeSelf);
        Assert.False(Ui.EndGamePanel.activeSelf);
        // The shop background slides back to x 0.
        Assert.Equal(0f, Ui.ShopBG.position.x, 3);
        ToContest();
        // The second rival is the CR hero.
        Assert.Equal(HeroType.CR, Gm.Enemy.CurHeroType);
        // The new rival is set up as the first was: turned to face the player, the two targeting each other.
        Assert.Equal((false, -1f), (Gm.Enemy.IsPlayer, Gm.Enemy.transform.right.x));
        Assert.Same(Gm.Enemy, Player.CurTarget);
        Assert.Same(Player, Gm.Enemy.CurTarget);
    }

    [Fact]
    public void OverdoseAbove260BpmKillsBleedsAndFadesTheEndPanelAfter3s()
    {
        StartGame();
        // Winstrol adds 18 beats: 245 + 18 = 263, over 260.
        Pm.HeartBeat = 245;
        // By mouth: no needle, so the only bleed is the death's.
        Do("drag " + Cell("Winstrol") + " Head");
        Assert.Equal(263, Pm.HeartBeat);
        Assert.True(Player.IsDead && Player.Animator.GetBool("IsDead"));
        // The death's bleed is placed at the player's own position.
        Assert.Equal(Player.transform.position, Assert.Single(Bleeds(Player)).transform.position);
        Assert.True(Ui.EndGamePanel.activeSelf);
        Do("wait 2.4");
        // The end image is still fully clear 2.4 s after the death and fully black 1.7 s after
        // that.
        Assert.Equal(0f, GameScene.EndImage.color.a);
        Do("wait 1.7");
        Assert.Equal(Color.black, GameScene.EndImage.color);
    }

    [Fact]
    public void ViewMovesTheCameraToTheUpperBody()
    {
        StartGame();
        // View 1 is the upper body: size 9 centred at -3.6, 1.2.
        Do("click View");
        Camera cam = Camera.main;
        Assert.Equal(1, Gm.CurView);
        Assert.Equal(9f, cam.orthographicSize);
        Assert.Equal(new Vector3(-3.6f, 1.2f, -10f), cam.transform.position);
    }

    [Fact]
    public void QuitEndsTheProgram()
    {
        StartGame();
        Assert.False(_S.Ended);
        // Quit marks the session ended and asks the host to quit.
        Do("click Quit");
        Assert.True(_S.Ended && Host.QuitRequested);
    }

    [Fact]
    public void SoundManagerPlaysByNameLoopsMusicStopsAllAndPersistsOnRequest()
    {
        StartGame();
        Transform sm = SoundManagerAddOne.Instance.transform;
        // The scene's own component is the instance; none is added beside it.
        Assert.Single(sm.gameObject.GetComponents<SoundManagerAddOne>());
        AudioSource music = sm.Find("MusicSource").GetChild(0).GetComponent<AudioSource>();
        AudioSource xiu = sm.Find("SoundSource").Find("xiu").GetComponent<AudioSource>();
        Logged.Clear();
        Sound("PlaySound", "xiu");
        // A name with no matching clip plays and logs nothing.
        Sound("PlaySound", "no such clip");
        Assert.Equal(new[] { "[sound] xiu" }, Logged);
        Sound("PlayMusic", "bgm");
        // Music loops until it is stopped.
        Assert.True(music.isPlaying && music.loop);
        Sound("StopMusicAndSound");
        Assert.False(music.isPlaying);
        // A sound still sounding (one-shots have no length in the stand-in, so its source plays).
        xiu.Play();
        Sound("PlaySound", "xiu");
        // With persistence on, the sound manager survives a scene reset and the playing source
        // keeps going.
        SoundManagerAddOne.Instance.PersistToggleChanged(true);
        Host.ResetScene();
        Assert.True(xiu.isPlaying);
        SoundManagerAddOne.Instance.PersistToggleChanged(false);
        Host.ResetScene();
        // With persistence off, the reset stops it.
        Assert.False(xiu.isPlaying);
    }

    /* The rules */

    [Fact]
    public void Route_InjectNotOnHead_OralNotOnBody_FoodByMouth_BothRoutesAnywhere()
    {
        StartGame();
        float[] muscles = Muscles;
        // Each pair takes a wrong route: injection on the head, an oral steroid on the body, food
        // on the chest.
        foreach (var (id, part) in new[] { ("Testosterone", "Head"), ("Dianabol", "LeftLeg1"), ("Protein", "Chest") })
        {
            string cell = Cell(id);
            Do("drag " + cell + " " + part);
            Assert.Equal(1, Floats(Player, "Failed"));
            // A refused item stays in its cell, and the next assert shows nothing was charged or
            // changed.
            Assert.Equal(cell, _S.CellOf(id));
        }
        Assert.Equal((3000, 60, 100, 45f), (Pm.CurGold, Pm.HeartBeat, Pm.LiverHealth, Pm.BodyFat));
        Assert.Equal(muscles, Muscles);
        Assert.False(NeedleOut);
        // Both routes by mouth: two random parts grow at half the rate, 25 * 0.005 each.
        Do("drag " + Cell("Winstrol") + " Head");
        // Winstrol costs 400 and adds 18 beats, and by mouth it takes 15 from the liver: 3000 -
        // 400 = 2600, 60 + 18 = 78, 100 - 15 = 85.
        Assert.Equal((2600, 78, 85), (Pm.CurGold, Pm.HeartBeat, Pm.LiverHealth));
        float[] grown = Muscles.Zip(muscles, (a, b) => a - b).Where(d => Math.Abs(d) > 1e-4).ToArray();
        Assert.Equal(2, grown.Length);
        Assert.All(grown, d => Assert.Equal(0.125f, d, 4));
        // And injected into a leg.
        float leg = Pm.RightLeg2Muscle;
        Do("drag " + Cell("HGH") + " RightLeg2");
        // HGH costs 800 and adds 80 beats, then takes 29 from the liver: 2600 - 800 = 1800, 78 +
        // 80 = 158, 85 - 29 = 56.
        Assert.Equal((1800, 158, 56), (Pm.CurGold, Pm.HeartBeat, Pm.LiverHealth));
        Assert.Equal(leg + 0.5f, Pm.RightLeg2Muscle, 4);
        Assert.True(NeedleOut);
    }

    [Fact]
    public void Gold_ShortOfThePriceFailsAndChargesNothing_ThePriceExactlyBuys()
    {
        StartGame();
        // One short of Testosterone's 300.
        Pm.CurGold = 299;
        string cell = Cell("Testosterone");
        Do("drag " + cell + " Chest");
        Assert.Equal(1, Floats(Player, "Failed"));
        Assert.Equal(cell, _S.CellOf("Testosterone"));
        Assert.Equal((299, 60, 100), (Pm.CurGold, Pm.HeartBeat, Pm.LiverHealth));
        Assert.False(NeedleOut);
        Pm.CurGold = 300;
        Do("drag " + cell + " Chest");
        // Exactly the price buys: 300 - 300 = 0.
        Assert.Equal((0, 75), (Pm.CurGold, Pm.HeartBeat));
        Assert.Null(_S.CellOf("Testosterone"));
    }

    [Fact]
    public void Grid_StacksThroughTheAmountSelectorWhenBothHoldMore_SwapsItemsOfEqualSize()
    {
        StartGame();
        GridInventoryItem dragged = Place("Egg", 1, 1, 2), baseEggs = Place("Egg", 3, 2, 3);
        // Dropping 2 eggs onto 3 eggs opens the amount selector instead of swapping.
        Do("drag 1,1 3,2");
        Assert.True(GameScene.AmountSelector.activeInHierarchy);
        // Add then Confirm merges the whole dragged stack: 2 + 3 = 5, and the dragged item is
        // destroyed.
        Do("click Add", "click Confirm");
        Assert.False(GameScene.AmountSelector.activeInHierarchy);
        Assert.Equal(5, baseEggs.amount);
        Assert.True(dragged == null && At(1, 1) == null);
        GridInventoryItem rice = Place("Rice", 4, 3), winstrol = At(0, 0);
        // Rice and Winstrol take the same space, so the drop swaps them.
        Do("drag 4,3 0,0");
        Assert.Same(rice, At(0, 0));
        Assert.Same(winstrol, At(4, 3));
    }

    [Fact]
    public void NextDay_Income100Plus1PercentFloored_HeartHalfwayTo60_LiverUpAQuarterTo100NotFrom0_LowEnergyCostsMuscle()
    {
        StartGame();
        Pm.CurGold = 3199;
        Pm.HeartBeat = 121;
        Pm.LiverHealth = 40;
        Pm.Energy = 21;
        float muscle = Muscles.Sum();
        Do("click NextDay");
        // Gold gains 100 plus 1% floored: 3199 + 100 + 31 = 3330. Heart moves halfway to 60: 121 -
        // (61 / 2 = 30) = 91. Liver gains a quarter of itself: 40 + 10 = 50.
        Assert.Equal((3330, 91, 50), (Pm.CurGold, Pm.HeartBeat, Pm.LiverHealth));
        Assert.InRange(Pm.Energy, 21, 30);
        // With energy at 21 a day's rest takes 0.05 muscle in total; at 31 it takes none.
        Assert.Equal(muscle - 0.05f, Muscles.Sum(), 4);
        Pm.LiverHealth = 90;
        Pm.Energy = 31;
        muscle = Muscles.Sum();
        Do("click NextDay");
        // Liver 90 would reach 112.5 but is capped at 100.
        Assert.Equal(100, Pm.LiverHealth);
        Assert.Equal(muscle, Muscles.Sum(), 4);
        Pm.LiverHealth = 0;
        Do("click NextDay");
        // A quarter of 0 is 0, so a liver at 0 never recovers.
        Assert.Equal(0, Pm.LiverHealth);
    }

    [Fact]
    public void Judge_AMatchScoresAndTheNextRoundComes1_5sLater_AMiss0_5sLater()
    {
        StartGame();
        ToContest();
        Do("wait 1", "click Action");
        // The requested pose is the one the selector shows: a match.
        Battle.CurAction = (ActionType)GameScene.Poses.CurIndex;
        Do("click Action");
        Assert.Equal(1, Floats(Player, "SUCCESS"));
        Assert.True(Player.Animator.IsTriggerSet(Battle.CurAction.ToString()));
        Assert.True(Battle.PlayerPoint >= 5);
        Do("wait 1.3");
        Assert.False(ActionButton.interactable || GameScene.Aim.IsMove);
        Do("wait 0.2");
        Assert.True(ActionButton.interactable && GameScene.Aim.IsMove);
        int points = Battle.PlayerPoint;
        Do("click Action");
        // Picks a pose other than the one shown, out of three, so the judging is a miss.
        Battle.CurAction = (ActionType)((GameScene.Poses.CurIndex + 1) % 3);
        Do("click Action");
        Assert.Equal(1, Floats(Player, "FAILED"));
        Assert.Equal(points, Battle.PlayerPoint);
        Do("wait 0.3");
        Assert.False(ActionButton.interactable || GameScene.Aim.IsMove);
        Do("wait 0.2");
        Assert.True(ActionButton.interactable && GameScene.Aim.IsMove);
    }

    [Fact]
    public void ContestEnd_ATieOpensTheEndPanelWhichFadesToBlack()
    {
        StartGame();
        ToContest();
        // The player keeps level with the rival to the last frame.
        for (int i = 0; i < 61 * 60 && !Ui.EndGamePanel.activeSelf; i++)
        {
            Battle.PlayerPoint = Battle.EnemyPoint;
            Host.Frame();
        }
        Assert.True(Ui.EndGamePanel.activeSelf);
        Assert.False(Gm.IsBattle || Ui.ShopPanel.activeSelf);
        // A tie ends the run: rival index and days left both drop to 0.
        Assert.Equal((0, 0), (Pm.CurEnemyIndex, Pm.PreDaysLeft));
        Do("wait 1.6");
        Assert.Equal(Color.black, GameScene.EndImage.color);
    }

    [Fact]
    public void Death_NotAt260BpmOrLiver0_LiverBelow0Kills()
    {
        StartGame();
        Pm.HeartBeat = 242;
        Pm.LiverHealth = 15;
        Do("drag " + Cell("Winstrol") + " Head");
        // 242 + 18 = 260 and 15 - 15 = 0: the limits themselves do not kill.
        Assert.Equal((260, 0), (Pm.HeartBeat, Pm.LiverHealth));
        Assert.False(Player.IsDead || Ui.EndGamePanel.activeSelf);
        Do("drag " + Cell("Protein") + " Head", "drag " + Cell("Anavar") + " Head");
        // Protein and Anavar take heart to 252 and liver to -10, and a liver below 0 kills.
        Assert.Equal((252, -10), (Pm.HeartBeat, Pm.LiverHealth));
        Assert.True(Player.IsDead && Ui.EndGamePanel.activeSelf);
    }

    [Fact]
    public void View_CyclesUpperBodyLegsWide_AndTheContestOpensWide()
    {
        StartGame();
        Camera cam = Camera.main;
        Do("click View", "click View");
        // View 2 is the legs: size 9 centred at -3.6, -5.1. Another click returns to the wide
        // view, size 12.9 at the origin.
        Assert.Equal((2, 9f, new Vector3(-3.6f, -5.1f, -10f)), (Gm.CurView, cam.orthographicSize, cam.transform.position));
        Do("click View");
        Assert.Equal((0, 12.9f, new Vector3(0f, 0f, -10f)), (Gm.CurView, cam.orthographicSize, cam.transform.position));
        Do("click View");
        ToContest();
        // Opening the contest resets the camera to the wide view.
        Assert.Equal((0, 12.9f), (Gm.CurView, cam.orthographicSize));
    }
}
