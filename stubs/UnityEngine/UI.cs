// Stand-in for Unity's UI components: they hold what src/ sets; nothing is drawn.
namespace UnityEngine.UI {
    public class Text : Component {
        public string text = "";
        public Color color;
    }

    public class Button : Component {
        public bool interactable = true;
        public ColorBlock colors;
    }

    public class Image : Component {
        public Sprite sprite;
        public float fillAmount = 1;
    }
}
