// Stand-in for Lottie.Forms: AnimationView holds the animation settings the XAML gives it.
using Xamarin.Forms;

namespace Lottie.Forms
{
    public enum AnimationSource { AssetOrBundle, Url, Json, EmbeddedResource, Stream }

    public enum RepeatMode { Restart, Infinite }

    public class AnimationView : View
    {
        public object Animation { get; set; }
        public AnimationSource AnimationSource { get; set; }
        public bool AutoPlay { get; set; }
        public RepeatMode RepeatMode { get; set; }
        public int RepeatCount { get; set; }
    }
}
