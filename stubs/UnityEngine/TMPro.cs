// Stands in for TextMeshPro: texts keep what they are given; nothing is drawn.
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

    public class TMP_Text : MaskableGraphic
    {
        public string text = "";
        public float fontSize = 36f;
        public TextAlignmentOptions alignment = TextAlignmentOptions.TopLeft;
    }

    public class TextMeshProUGUI : TMP_Text { }

    /// <summary>A text in the world, not on a canvas.</summary>
    public class TextMeshPro : TMP_Text
    {
        public int sortingLayerID;
    }

    public class TMP_InputField : Selectable
    {
        public string text = "";
    }
}
