// Stand-in for Prism.DryIoc.Forms' PrismApplication (written from this app's calls); the work is in Prism.PrismApplicationBase.
namespace Prism.DryIoc
{
    public abstract class PrismApplication : PrismApplicationBase
    {
        protected PrismApplication(IPlatformInitializer initializer = null) : base(initializer)
        {
        }
    }
}
