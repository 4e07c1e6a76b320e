// Stand-in for the game engine's UI module (UnityEngine.UI): graphics as plain data, nothing drawn. Not the engine.
namespace UnityEngine.UI
{
    /// <summary>
    /// Concrete here and draws nothing, whereas the engine's Graphic is abstract and renders
    /// through a CanvasRenderer.
    /// </summary>
    public class Graphic : MonoBehaviour { public Color color = Color.white; public bool raycastTarget = true; }
    public class Image : Graphic { public Sprite sprite; public bool preserveAspect; }
    public class Text : Graphic
    {
        public Font font;
        public string text = "";
        public int fontSize = 14;
        public FontStyle fontStyle;
        public TextAnchor alignment;
        public HorizontalWrapMode horizontalOverflow;
        public VerticalWrapMode verticalOverflow;
    }
    public class Outline : MonoBehaviour { public Color effectColor = new Color(0f, 0f, 0f, 0.5f); }
    public class RectMask2D : MonoBehaviour { }
    public class CanvasScaler : MonoBehaviour
    {
        public enum ScaleMode { ScaleWithScreenSize }
        public ScaleMode uiScaleMode;
        public Vector2 referenceResolution = new Vector2(800f, 600f);
        public float matchWidthOrHeight;
    }
}
