// Stand-in for Unity's UI: a Text and an Image keep what the game sets on them; nothing is drawn.
namespace UnityEngine.UI {
    public class Text : Component {
        public string text = "";
        public Color color = Color.white;
    }

    public class Image : Component {
        public Sprite sprite;
        public Color color = Color.white;
    }
}
