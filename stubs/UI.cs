// A plain stand-in for Unity's UI Image and TextMeshPro's text and dropdown, not the real
// packages: they hold the values that the scripts set and read, and draw nothing.
using UnityEngine;

namespace UnityEngine.UI
{
    public class Image : Component
    {
        public Color color;
        public float fillAmount = 1;
    }
}

namespace TMPro
{
    public class TMP_Text : Component
    {
        public string text = "";
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TMP_Dropdown : Component
    {
        public int value;
    }
}
