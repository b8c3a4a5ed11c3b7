// Stand-in for Prism (Prism.Forms + Prism.DryIoc): the container and its registry.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Prism.Ioc
{
    public interface IContainerRegistry
    {
        void RegisterForNavigation<TView>(string name = null);
        void RegisterForNavigation<TView, TViewModel>(string name = null);
        void RegisterDialog<TView, TViewModel>(string name = null);
        void RegisterSingleton<TFrom, TTo>() where TTo : TFrom;
        void RegisterSingleton<T>();
    }

    internal sealed class PrismContainer : IContainerRegistry
    {
        internal static PrismContainer Current;
        private readonly Dictionary<Type, Func<object>> _factories = new Dictionary<Type, Func<object>>();
        internal readonly Dictionary<string, Type> Pages = new Dictionary<string, Type>();
        internal readonly Dictionary<string, Type> Dialogs = new Dictionary<string, Type>();
        internal readonly Dictionary<Type, Type> ViewModels = new Dictionary<Type, Type>();

        public void RegisterForNavigation<TView>(string name = null) => Pages[name ?? typeof(TView).Name] = typeof(TView);

        public void RegisterForNavigation<TView, TViewModel>(string name = null)
        {
            RegisterForNavigation<TView>(name);
            ViewModels[typeof(TView)] = typeof(TViewModel);
        }

        public void RegisterDialog<TView, TViewModel>(string name = null)
        {
            Dialogs[name ?? typeof(TView).Name] = typeof(TView);
            ViewModels[typeof(TView)] = typeof(TViewModel);
        }

        public void RegisterSingleton<TFrom, TTo>() where TTo : TFrom
        {
            object instance = null;
            _factories[typeof(TFrom)] = () => instance ?? (instance = Create(typeof(TTo)));
        }

        public void RegisterSingleton<T>() => RegisterSingleton<T, T>();

        internal void RegisterInstance<T>(T instance) => _factories[typeof(T)] = () => instance;

        internal object Resolve(Type type) => _factories.TryGetValue(type, out var factory) ? factory() : Create(type);

        /// <summary>
        /// Picks the public constructor with the most parameters and resolves each parameter the
        /// same way, with no check for a dependency cycle, so a cycle recurses until the stack
        /// overflows; DryIoc detects such a cycle and throws.
        /// </summary>
        private object Create(Type type)
        {
            var ctor = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).FirstOrDefault()
                ?? throw new InvalidOperationException($"Cannot resolve {type.FullName}: no public constructor");
            return ctor.Invoke(ctor.GetParameters().Select(p => Resolve(p.ParameterType)).ToArray());
        }
    }
}
