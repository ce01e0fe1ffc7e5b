// Stand-in for the Unity engine's UI: components that hold the values the scripts set and read.
// Nothing is drawn.
namespace UnityEngine
{
    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color green
        {
            get { return new Color(0, 1, 0, 1); }
        }

        public static Color red
        {
            get { return new Color(1, 0, 0, 1); }
        }
    }

    public class CanvasGroup : Component
    {
        public float alpha = 1;
        public bool blocksRaycasts = true;
    }
}

namespace UnityEngine.UI
{
    public class Text : MonoBehaviour
    {
        public string text = string.Empty;
    }

    public class InputField : MonoBehaviour
    {
        public string text = string.Empty;
    }

    public class Dropdown : MonoBehaviour
    {
        public int value;
    }

    public class ScrollRect : MonoBehaviour
    {
        public Transform content;
    }

    public class Image : MonoBehaviour
    {
        /// <summary>
        /// Here this is a plain field, so values outside 0 to 1 stay as set, whereas Unity's Image
        /// clamps fillAmount.
        /// </summary>
        public float fillAmount = 1;
        public Color color = new Color(1, 1, 1, 1);
    }
}
