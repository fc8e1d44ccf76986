// Stand-in for FFImageLoading.Svg.Forms' SvgCachedImage (the library is not served): a CachedImage
// whose source is an SVG file name.
using FFImageLoading.Forms;

namespace FFImageLoading.Svg.Forms
{
    public class SvgCachedImage : CachedImage
    {
    }
}
