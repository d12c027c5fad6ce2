/*
 * A content page that carries a start and an end color.
 */
namespace Seldania
{
    using Xamarin.Forms;
    using XamSvg;
    
    public class GradientContentPage : ContentPage
    {
        public Color StartColor { get; set; }

        public Color EndColor { get; set; }
    }
}
