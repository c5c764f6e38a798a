// Stand-in for the Vector Graphics package's SVGImage (package not rebuilt; see README).
using UnityEngine.UI;

namespace Unity.VectorGraphics
{
    public class SVGImage : MaskableGraphic { }
}
