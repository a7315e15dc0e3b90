// Stand-in for the Ninject package (not served by the package registry): a small working
// container with only the members deploylib calls. Constructor injection through the public
// constructor, transient unless InSingletonScope, IKernel resolving to the kernel itself.
using System;
using System.Collections.Generic;
using System.Linq;
using Ninject.Modules;

namespace Ninject
{
    public interface IContext
    {
    }

    public interface IKernel : IDisposable
    {
        object Get(Type service);
    }

    public static class ResolutionExtensions
    {
        public static T Get<T>(this IKernel kernel) => (T)kernel.Get(typeof(T));
    }

    public class StandardKernel : IKernel, IContext
    {
        private readonly Dictionary<Type, IBinding> _bindings = new Dictionary<Type, IBinding>();

        public StandardKernel(params NinjectModule[] modules)
        {
            foreach (var module in modules)
            {
                module.Load();
                foreach (var binding in module.Bindings)
                {
                    // A later binding for the same service replaces an earlier one in this stub,
                    // whereas Ninject keeps both and fails on Get when more than one binding
                    // matches.
                    _bindings[binding.Service] = binding;
                }
            }
        }

        public object Get(Type service)
        {
            if (service == typeof(IKernel))
            {
                return this;
            }

            if (!_bindings.TryGetValue(service, out var binding))
            {
                // An unbound service throws InvalidOperationException here, unlike Ninject, which
                // self-binds concrete classes and otherwise throws ActivationException.
                throw new InvalidOperationException($"No binding for {service}");
            }

            if (binding.Singleton && binding.Instance != null)
            {
                return binding.Instance;
            }

            var instance = binding.Method != null ? binding.Method(this) : Create(binding.Implementation);
            if (binding.Singleton)
            {
                binding.Instance = instance;
            }

            return instance;
        }

        private object Create(Type implementation)
        {
            var constructor = implementation.GetConstructors().OrderByDescending(c => c.GetParameters().Length).First();
            return constructor.Invoke(constructor.GetParameters().Select(p => Get(p.ParameterType)).ToArray());
        }

        /// <summary>
        /// Empty in this stub, whereas disposing a Ninject kernel also disposes it.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public interface IBinding
    {
        Type Service { get; }
        Type Implementation { get; }
        Func<IContext, object> Method { get; }
        bool Singleton { get; }
        object Instance { get; set; }
    }

    public class BindingSyntax<T> : IBinding
    {
        public Type Service => typeof(T);
        public Type Implementation { get; private set; }
        public Func<IContext, object> Method { get; private set; }
        public bool Singleton { get; private set; }
        public object Instance { get; set; }

        public BindingSyntax<T> To<TImplementation>() where TImplementation : T
        {
            Implementation = typeof(TImplementation);
            return this;
        }

        public BindingSyntax<T> ToMethod(Func<IContext, T> method)
        {
            Method = ctx => method(ctx);
            return this;
        }

        public void InSingletonScope()
        {
            Singleton = true;
        }
    }
}

namespace Ninject.Modules
{
    public abstract class NinjectModule
    {
        internal List<IBinding> Bindings { get; } = new List<IBinding>();

        public abstract void Load();

        protected BindingSyntax<T> Bind<T>()
        {
            var binding = new BindingSyntax<T>();
            Bindings.Add(binding);
            return binding;
        }
    }
}
