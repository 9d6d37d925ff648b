// Stand-in for Prism's container abstractions and PrismApplication bootstrapping (written from this app's calls).
using System;
using System.Collections.Generic;
using System.Linq;
using Prism.Events;
using Prism.Ioc;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Forms;

namespace Prism
{
    public interface IPlatformInitializer
    {
        void RegisterTypes(IContainerRegistry containerRegistry);
    }

    /// <summary>
    /// Creates the container, registers the framework services, the platform's and the app's types,
    /// then calls OnInitialized, all from the constructor.
    /// </summary>
    public abstract class PrismApplicationBase : Application
    {
        protected PrismApplicationBase(IPlatformInitializer initializer = null)
        {
            var container = new PrismContainer();
            Container = container;
            NavigationService = new PageNavigationService(null);
            container.RegisterInstance<IContainerRegistry>(container);
            container.RegisterInstance<IContainerProvider>(container);
            container.RegisterInstance<IEventAggregator>(new EventAggregator());
            container.RegisterInstance<IPageDialogService>(new PageDialogService());
            container.Register(typeof(INavigationService), () => new PageNavigationService(null));
            initializer?.RegisterTypes(container);
            RegisterTypes(container);
            OnInitialized();
        }

        public IContainerProvider Container { get; }

        /// <summary>Navigation from the application root: the first NavigateAsync sets MainPage.</summary>
        protected INavigationService NavigationService { get; }

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        protected abstract void OnInitialized();
    }
}

namespace Prism.Ioc
{
    public interface IContainerProvider
    {
        T Resolve<T>();
        object Resolve(Type type);
    }

    public interface IContainerRegistry
    {
        void RegisterInstance<TInterface>(TInterface instance);
        void Register<TFrom, TTo>() where TTo : TFrom;
        void RegisterSingleton<TFrom, TTo>() where TTo : TFrom;
        void RegisterForNavigation<TView>(string name = null) where TView : Page;
        void RegisterForNavigation<TView, TViewModel>(string name = null) where TView : Page;
    }

    /// <summary>
    /// Constructor injection: an unregistered concrete type is built with its public constructor that
    /// has the most parameters, each resolved in turn.
    /// </summary>
    internal class PrismContainer : IContainerRegistry, IContainerProvider
    {
        private readonly Dictionary<Type, Func<object>> _factories = new Dictionary<Type, Func<object>>();

        public PrismContainer()
        {
            Current = this;
        }

        internal static PrismContainer Current { get; private set; }

        internal Dictionary<string, Type> Views { get; } = new Dictionary<string, Type>();
        internal Dictionary<Type, Type> ViewModels { get; } = new Dictionary<Type, Type>();

        public void RegisterInstance<TInterface>(TInterface instance) => _factories[typeof(TInterface)] = () => instance;

        public void Register<TFrom, TTo>() where TTo : TFrom => _factories[typeof(TFrom)] = () => Create(typeof(TTo), null);

        public void RegisterSingleton<TFrom, TTo>() where TTo : TFrom
        {
            object instance = null;
            _factories[typeof(TFrom)] = () => instance ?? (instance = Create(typeof(TTo), null));
        }

        public void RegisterForNavigation<TView>(string name = null) where TView : Page
        {
            // Only records the name in this stub; Prism also registers the page in the container
            // so that it can be resolved from it.
            Views[name ?? typeof(TView).Name] = typeof(TView);
        }

        public void RegisterForNavigation<TView, TViewModel>(string name = null) where TView : Page
        {
            RegisterForNavigation<TView>(name);
            ViewModels[typeof(TView)] = typeof(TViewModel);
        }

        internal void Register(Type type, Func<object> factory) => _factories[type] = factory;

        public T Resolve<T>() => (T)Resolve(typeof(T), null);

        public object Resolve(Type type) => Resolve(type, null);

        internal object Resolve(Type type, IDictionary<Type, object> overrides)
        {
            if (overrides != null && overrides.TryGetValue(type, out var value))
            {
                return value;
            }
            if (_factories.TryGetValue(type, out var factory))
            {
                return factory();
            }
            if (type.IsInterface || type.IsAbstract)
            {
                throw new InvalidOperationException($"No registration for {type.FullName}");
            }
            return Create(type, overrides);
        }

        private object Create(Type type, IDictionary<Type, object> overrides)
        {
            // Picks the constructor with the most parameters even if some of them cannot be
            // resolved, and has no check for circular dependencies; DryIoc, which Prism.DryIoc
            // uses, throws on a recursive dependency.
            var ctor = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).First();
            var args = ctor.GetParameters().Select(p => Resolve(p.ParameterType, overrides)).ToArray();
            return ctor.Invoke(args);
        }
    }
}
