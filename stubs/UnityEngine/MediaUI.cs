// Stand-in for the game engine (UnityEngine): canvases and fonts as plain data, nothing drawn. Not the engine.
namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay }
    public enum FontStyle { Normal, Bold }
    public enum TextAnchor { MiddleCenter = 4 }
    public enum HorizontalWrapMode { Wrap, Overflow }
    public enum VerticalWrapMode { Overflow }

    public class Font : Object { }
    public class Canvas : Behaviour { public RenderMode renderMode; public int sortingOrder; }
    public class CanvasGroup : Behaviour { public float alpha = 1f; public bool interactable = true, blocksRaycasts = true; }
}
