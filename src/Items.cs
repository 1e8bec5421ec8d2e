/*
 * ScriptableObject data assets for grid items, each carrying a Price from GridItemProperties. Food
 * adds a name, description and food type. Steroids add heart and liver damage, muscle and dryness
 * gains and an intake route.
 */
using UnityEngine;
using static GlobalParameters;

[CreateAssetMenu(menuName = "X/FoodItemProperties")]
public class FoodItemProperties : GridItemProperties
{
    public string CNName;
    public string Description;
    public FoodType CurFood;
}
[CreateAssetMenu(menuName = "X/SteroidItemProperties")]
public class SteroidItemProperties : GridItemProperties
{
    public string CNName;
    public string Description;
    public string NegDescription;
    public InType InWay;
    public int HeartDamage;
    public int LiverDamage;
    public float MuscleImprove;
    public float DryImprove;
}
public class GridItemProperties : ScriptableObject
{
    public int Price;
}
[CreateAssetMenu(menuName = "X/SODataBase")]
public class SODataBase : SingleScriptableObject<SODataBase>
{
}
