/*
 * Shared static data and helpers for the game: enums for foods, statuses, body parts, bullets,
 * heroes and actions, and lookup tables from rig node names and enums to display labels. It also
 * holds small utilities for colours, pop-out tweens, distinct random numbers and body-part intake
 * checks. GapDays sets how many InitGame calls separate battles.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public static class GlobalParameters
{
    #region 公共参数
    /// <summary>
    /// Parsed once when the class initialises; GetColorByHex returns a Color, converted implicitly
    /// to Color32.
    /// </summary>
    public static Color32 Blue = GetColorByHex("#00A5FF");//蓝色
    #endregion
    public enum FoodType
    {
        Rice, CookBook, Protein, Egg, SunFlower, PigBrain
    }
    public enum StatusType
    {
        QiuSheng, ChouXiang, LiuLiang, Sun
    }
    //身体部位
    public enum BodyParts
    {
        LeftArm1, LeftArm2, RightArm1, RightArm2, Chest, Belly,
        LeftLeg1, LeftLeg2, RightLeg1, RightLeg2, Head
    }
    /// <summary>
    /// Maps rig transform names to body parts; Belly has no entry here or in BodyPartsCN.
    /// </summary>
    public static Dictionary<string, BodyParts> BodyPartsNodes = new Dictionary<string, BodyParts>() {
        { "bone_66",BodyParts.LeftArm1},
        { "bone_69",BodyParts.LeftArm2},
        { "bone_59",BodyParts.RightArm1},
        { "bone_62",BodyParts.RightArm2},
        { "Head",BodyParts.Head},
        { "Chest",BodyParts.Chest},
        { "bone_230",BodyParts.LeftLeg1},
        { "bone_234",BodyParts.LeftLeg2},
        { "bone_240",BodyParts.RightLeg1},
        { "bone_244",BodyParts.RightLeg2},
    };
    /// <summary>
    /// Head's label is the same text that GetInTypeCN gives for Oral.
    /// </summary>
    public static Dictionary<BodyParts, string> BodyPartsCN = new Dictionary<BodyParts, string>() {
        { BodyParts.LeftArm1,"左肱二头肌&肱三头肌"},
        { BodyParts.LeftArm2,"左肱肌&下臂"},
        { BodyParts.RightArm1,"右肱二头肌&肱三头肌"},
        { BodyParts.RightArm2,"右肱肌&下臂"},
        { BodyParts.Head, "口服"},
        { BodyParts.Chest,"胸大肌"},
        { BodyParts.LeftLeg1,"左股四头肌"},
        { BodyParts.LeftLeg2,"左小腿肌"},
        { BodyParts.RightLeg1,"右股四头肌"},
        { BodyParts.RightLeg2,"右小腿肌"},
    };
    //投掷物
    public enum BulletType
    {
        Normal, Fire, Snow, Spike, Cabbage, Puff, Corn, Cob
    }

    /// <summary>
    /// 角色类型
    /// </summary>
    public enum HeroType
    {
        AN, DLW, GJL, CR, SPEED, LN, KLS
    }
    /// <summary>
    /// 动作类型
    /// </summary>
    public enum ActionType
    {
        M1, M2, M3
    }
    // Only named by the equipment lists of GameManager and ControlActor; no kind is defined yet.
    public enum EquipType { }
    public static Dictionary<ActionType, string> ActionTypeCN = new Dictionary<ActionType, string>() {
        { ActionType.M1,"前展肱二头肌"},
        { ActionType.M2,"蟹式展示"},
        { ActionType.M3,"正展腹部和大腿"},
    };
    /// <summary>
    /// 获取16进制颜色
    /// </summary>
    public static Color GetColorByHex(string colorString)
    {
        Color color;

        // An unparsable string is logged and yields white rather than throwing.
        if (ColorUtility.TryParseHtmlString(colorString, out color))
        {
            return color;
        }
        else
        {
            Debug.LogError("Invalid color string: " + colorString);
            return Color.white;
        }
    }
    #region 药物
    /// <summary>
    /// 弹出游戏物体
    /// </summary>
    public static void PopOut(GameObject go)
    {
        // SetRelative makes the target an offset: x between -6 and 6 and y between 7 and 9,
        // reached over 0.6 to 0.9 seconds. The object needs a ControlItem, which becomes movable
        // only when the tween ends.
        go.transform.DOMove(new Vector3(Random.Range(-6f, 6f), Random.Range(7f, 9f), 0), Random.Range(0.6f, 0.9f)).SetRelative(true).OnComplete(() =>
        {
            go.GetComponent<ControlItem>().Movable = true;
        });
    }
    public enum InType { Oral, Inject, OAndI }
    public static string GetInTypeCN(InType it)
    {
        switch (it)
        {
            case InType.Oral:
                return "口服";
            case InType.Inject:
                return "注射";
            case InType.OAndI:
                return "口服/注射";
            default:
                return "";
        }
    }
    #endregion
    #region 随机
    /// <summary>
    /// 生成不重复随机数数组
    /// </summary>
    public static List<int> GetRandomNumberNoRepeat(int min, int max, int count)
    {
        List<int> result = new List<int>();
        System.Random random = new System.Random();

        while (result.Count < count)
        {
            // Next excludes its upper bound, so max + 1 makes the range min to max inclusive.
            // Count must not exceed max - min + 1, or the loop cannot finish. For example, (1, 3,
            // 3) returns 1, 2 and 3 in some order.
            int randomNumber = random.Next(min, max + 1);
            if (!result.Contains(randomNumber))
            {
                result.Add(randomNumber);
            }
        }

        return result;
    }
    #endregion
    public static float MaxMuscle = 1;
    public static int GapDays = 3;

    public static bool IsAvaToUse(GlobalParameters.BodyParts bp, GlobalParameters.InType it)
    {
        // Head rejects Inject and every other part rejects Oral, while OAndI passes everywhere. So
        // Chest with Oral gives false, and Head with OAndI gives true.
        if (bp == GlobalParameters.BodyParts.Head)
        {
            if (it == GlobalParameters.InType.Inject)
                return false;
        }
        if (bp != GlobalParameters.BodyParts.Head)
            if (it == GlobalParameters.InType.Oral)
                return false;
        return true;

    }

}
