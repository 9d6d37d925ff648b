using Xamarin.Forms;

namespace DorriFen.Driver.Factories
{
    public static class LoadImageFactory
    {
        /// <summary>
        /// Shows the image whose source is the bindingContext's propertyName: target itself when
        /// it is an Image, otherwise a new Image put into the target container.
        /// </summary>
        public static void LoadFactory(View target, object bindingContext, string propertyName)
        {
            Image image = target as Image ?? new Image { Aspect = Aspect.AspectFit };
            image.SetBinding(Image.SourceProperty, new Binding(propertyName) { Source = bindingContext });
            if (image == target)
                return;
            if (target is ContentView view)
                view.Content = image;
            else if (target is Layout<View> layout && !layout.Children.Contains(image))
                layout.Children.Add(image);
        }
    }
}
