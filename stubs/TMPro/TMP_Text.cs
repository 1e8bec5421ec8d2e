// Stand-in for TextMeshPro: TMP_Text, the UI text TextMeshProUGUI and the world text TextMeshPro.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>
    /// Text with its colour (Graphic.color). Rich-text tags stay in the string as given.
    /// </summary>
    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] private string _Text = "";

        public virtual string text { get => _Text; set => _Text = value; }
    }

    /// <summary>Text on a canvas: a UI graphic that UI raycasts can hit.</summary>
    public class TextMeshProUGUI : TMP_Text
    {
    }

    /// <summary>Text placed in the world; UI raycasts never see it.</summary>
    public class TextMeshPro : TMP_Text
    {
    }
}
