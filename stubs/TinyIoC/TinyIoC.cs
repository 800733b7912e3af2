// Stand-in for the TinyIoC container, which no package registry here serves. Written from its
// callers in this code: a process-wide container that registers types, instances and named
// registrations, and resolves them with their constructor parameters.
namespace TinyIoC
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public sealed class TinyIoCContainer
    {
        public sealed class RegisterOptions
        {
            private readonly Registration registration;

            internal RegisterOptions(Registration registration)
            {
                this.registration = registration;
            }

            /// <summary>
            /// Each resolve builds a new object instead of sharing one.
            /// </summary>
            public RegisterOptions AsMultiInstance()
            {
                registration.MultiInstance = true;
                return this;
            }
        }

        internal sealed class Registration
        {
            public Type Implementation;
            public object Instance;
            public bool MultiInstance;
        }

        private readonly Dictionary<Tuple<Type, string>, Registration> registrations = new Dictionary<Tuple<Type, string>, Registration>();

        public static TinyIoCContainer Current { get; } = new TinyIoCContainer();

        public RegisterOptions Register<TRegister, TImplementation>(string name = "")
            where TRegister : class
            where TImplementation : class, TRegister
        {
            return Add(typeof(TRegister), name, new Registration { Implementation = typeof(TImplementation) });
        }

        public RegisterOptions Register<TRegister>(TRegister instance)
            where TRegister : class
        {
            return Add(typeof(TRegister), string.Empty, new Registration { Instance = instance });
        }

        public TResolve Resolve<TResolve>(string name = "")
            where TResolve : class
        {
            return (TResolve)Resolve(typeof(TResolve), name ?? string.Empty);
        }

        public bool TryResolve<TResolve>(out TResolve resolved)
            where TResolve : class
        {
            try
            {
                resolved = Resolve<TResolve>();
                return true;
            }
            catch (TinyIoCResolutionException)
            {
                resolved = null;
                return false;
            }
        }

        private RegisterOptions Add(Type type, string name, Registration registration)
        {
            lock (registrations)
            {
                registrations[Tuple.Create(type, name ?? string.Empty)] = registration;
            }

            return new RegisterOptions(registration);
        }

        private object Resolve(Type type, string name)
        {
            Registration registration;
            lock (registrations)
            {
                registrations.TryGetValue(Tuple.Create(type, name), out registration);
            }

            if (registration == null)
            {
                // A missing named registration throws here, whereas TinyIoC by default falls back
                // to the unnamed registration of the type.
                if (name.Length > 0 || type.IsAbstract || type.IsInterface)
                {
                    throw new TinyIoCResolutionException(type);
                }

                return Construct(type);
            }

            if (registration.MultiInstance)
            {
                return Construct(registration.Implementation);
            }

            lock (registration)
            {
                return registration.Instance ?? (registration.Instance = Construct(registration.Implementation));
            }
        }

        /// <summary>
        /// Uses the public constructor with the most parameters, each resolved from this container.
        /// </summary>
        private object Construct(Type type)
        {
            // Takes the public constructor with the most parameters even when some of them cannot
            // be resolved, so resolution then fails; TinyIoC itself tries constructors from the
            // widest down and takes the first whose parameters it can resolve.
            var constructor = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length)
                .FirstOrDefault();
            if (constructor == null)
            {
                throw new TinyIoCResolutionException(type);
            }

            var arguments = constructor.GetParameters().Select(p => Resolve(p.ParameterType, string.Empty)).ToArray();
            return constructor.Invoke(arguments);
        }
    }

    public class TinyIoCResolutionException : Exception
    {
        public TinyIoCResolutionException(Type type)
            : base("Unable to resolve type: " + type.FullName)
        {
        }
    }
}
