using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace ZaltaTor.Controls
{
    public partial class SkeletonLoader : UserControl
    {
        /// <summary>
        /// Cached by StartShimmerAnimation so that Stop calls and the fade-out completion can halt
        /// the same storyboard; null until the control has loaded.
        /// </summary>
        private Storyboard? _shimmerStoryboard;
        
        public SkeletonLoader()
        {
            InitializeComponent();
            // The shimmer starts on Loaded rather than in the constructor, so that the named
            // transform in the template exists before the storyboard targets it.
            Loaded += SkeletonLoader_Loaded;
        }
        
        private void SkeletonLoader_Loaded(object sender, RoutedEventArgs e)
        {
            StartShimmerAnimation();
        }
        
        public void StartShimmerAnimation()
        {
            _shimmerStoryboard = (Storyboard)Resources["ShimmerStoryboard"];
            _shimmerStoryboard?.Begin();
        }
        
        public void StopShimmerAnimation()
        {
            _shimmerStoryboard?.Stop();
        }
        
        public void FadeOutAndCollapse()
        {
            // Fade out animation before collapsing
            var fadeOutAnimation = new DoubleAnimation(1.0, 0.0, TimeSpan.FromMilliseconds(300))
            {
                EasingFunction = new CubicEase { EasingMode = EasingMode.EaseIn }
            };
            
            // Collapsing and restoring full opacity happen only after the 300 ms fade finishes, so
            // the control is ready to be shown again at full opacity. The finished animation is
            // removed first; it would otherwise keep holding the opacity at zero.
            fadeOutAnimation.Completed += (_, _) =>
            {
                _shimmerStoryboard?.Stop();
                Visibility = Visibility.Collapsed;
                BeginAnimation(OpacityProperty, null);
                Opacity = 1; // Reset opacity for next time
            };
            
            // Use BeginAnimation which will replace any previous opacity animations
            BeginAnimation(OpacityProperty, fadeOutAnimation);
        }
    }
}
