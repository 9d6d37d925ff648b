using System.Threading.Tasks;
using Xamarin.Forms;

namespace DorriFen.Driver.ChangeEvents
{
    /// <summary>
    /// Page transitions: the content slides sideways, an ad slides up in and down out.
    /// </summary>
    public static class PageAnimations
    {
        /// <summary>
        /// Slides the page content to position (a fraction of the page width); when closing it
        /// slides out past the right edge instead.
        /// </summary>
        public static Task SlideMenu(this Page page, double position, bool isClosing = false)
        {
            View content = (page as ContentPage)?.Content;
            if (content == null)
                return Task.CompletedTask;
            double x = isClosing ? page.Width : page.Width * position;
            return content.TranslateTo(x, content.TranslationY, Helpers.Constants.FADE_DURATION, Easing.CubicInOut);
        }

        public static Task AdIn(this Page page, View ad)
        {
            ad.TranslationY = page.Height;
            ad.Opacity = 0;
            ad.IsVisible = true;
            return Task.WhenAll(
                ad.TranslateTo(ad.TranslationX, 0, Helpers.Constants.FADE_DURATION, Easing.CubicOut),
                ad.FadeTo(1, Helpers.Constants.FADE_DURATION));
        }

        public static async Task AdOut(this Page page, View ad)
        {
            await Task.WhenAll(
                ad.TranslateTo(ad.TranslationX, page.Height, Helpers.Constants.FADE_DURATION, Easing.CubicIn),
                ad.FadeTo(0, Helpers.Constants.FADE_DURATION));
            ad.IsVisible = false;
        }
    }
}
