// Stand-in for the Unity engine's UI module (namespace UnityEngine.UI): only the members the game's scripts call.
namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        public string text { get; set; } = "";
    }

    public class Image : Behaviour
    {
        public Sprite sprite { get; set; }
    }

    public class GraphicRaycaster : Behaviour
    {
    }
}
