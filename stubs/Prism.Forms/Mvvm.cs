// Stand-in for Prism's BindableBase and ViewModelLocator (written from this app's calls).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Prism.Ioc;
using Prism.Navigation;
using Xamarin.Forms;

namespace Prism.Mvvm
{
    public abstract class BindableBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value))
            {
                return false;
            }
            storage = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs args)
        {
            PropertyChanged?.Invoke(this, args);
        }
    }

    /// <summary>
    /// Gives a page its view model: the one registered with RegisterForNavigation, else by convention
    /// Views.XPage -> ViewModels.XPageViewModel. The view model gets a navigation service bound to the page.
    /// </summary>
    public static class ViewModelLocator
    {
        public static readonly BindableProperty AutowireViewModelProperty =
            BindableProperty.CreateAttached("AutowireViewModel", typeof(bool), typeof(ViewModelLocator), false,
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                    if ((bool)newValue && bindable is Page page)
                    {
                        Autowire(page);
                    }
                });

        public static bool GetAutowireViewModel(BindableObject bindable) => (bool)bindable.GetValue(AutowireViewModelProperty);

        public static void SetAutowireViewModel(BindableObject bindable, bool value) => bindable.SetValue(AutowireViewModelProperty, value);

        internal static void Autowire(Page page)
        {
            var container = PrismContainer.Current;
            if (page.BindingContext != null || container == null)
            {
                return;
            }
            var pageType = page.GetType();
            if (!container.ViewModels.TryGetValue(pageType, out var vmType))
            {
                var name = pageType.FullName.Replace(".Views.", ".ViewModels.");
                // Always appends "ViewModel", so Views.MainView maps to
                // ViewModels.MainViewViewModel in this stub, where Prism's convention gives
                // MainViewModel for a view name ending in View.
                vmType = name == pageType.FullName ? null : pageType.Assembly.GetType(name + "ViewModel");
            }
            if (vmType != null)
            {
                var overrides = new Dictionary<Type, object> { { typeof(INavigationService), new PageNavigationService(page) } };
                page.BindingContext = container.Resolve(vmType, overrides);
            }
        }
    }
}
