// Stands in for the Unity engine's UI controls: the values that the screens set and read. No
// events: a test or the player calls a screen's handler as Unity's UI events would.
namespace UnityEngine.UI
{
    public class Text : MonoBehaviour
    {
        public string text = "";
    }

    public class InputField : MonoBehaviour
    {
        public string text = "";
    }

    public class Toggle : MonoBehaviour
    {
        public bool isOn;
    }

    public class Slider : MonoBehaviour
    {
        private float current;

        /// <summary>
        /// Kept within the slider's range, 0 to 1.
        /// </summary>
        public float value
        {
            get { return current; }
            set { current = value < 0f ? 0f : (value > 1f ? 1f : value); }
        }
    }
}
