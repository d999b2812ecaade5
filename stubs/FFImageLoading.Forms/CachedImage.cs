// Stand-in for FFImageLoading.Forms: CachedImage shows its image as a plain Forms Image does.
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public class CachedImage : Image
    {
    }
}
