// Stand-in for FastLineRenderer (DigitalRuby), a line-drawing renderer: the line is drawn by the MeshRenderers under its object.
using UnityEngine;

namespace DigitalRuby.FastLineRenderer
{
    public class FastLineRenderer : MonoBehaviour
    {
        public MeshRenderer[] getRenderers()
        {
            return GetComponentsInChildren<MeshRenderer>(true);
        }
    }
}
