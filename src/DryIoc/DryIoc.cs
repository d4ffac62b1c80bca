#pragma warning disable 1591 // "Missing XML-comment"

namespace DryIoc
{
    using System;
    using System.Collections;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq.Expressions;
    using System.Reflection;
    using System.Reflection.Emit;
    using System.Runtime.CompilerServices;
    using System.Runtime.ExceptionServices;
    using System.Xml.Serialization;
    using ImTools;
    public interface IConcreteFactoryGenerator
    {
        ImHashMap<KV<Type, object>, ReflectionFactory> GeneratedFactories { get; }
        Factory GetGeneratedFactory(Request request, bool ifErrorReturnDefault = false);
    }

    public interface IContainer : IRegistrator, IResolverContext
    {
        Rules Rules { get; }
        IScope OwnCurrentScope { get; }
        /// <summary>
        /// Produces a container configured with the given rules, scope context, registry sharing
        /// mode and singleton scope.
        /// </summary>
        IContainer With(Rules rules, IScopeContext scopeContext, RegistrySharing registrySharing, IScope singletonScope);
        IContainer WithNoMoreRegistrationAllowed(bool ignoreInsteadOfThrow = false);
        Factory ResolveFactory(Request request);
        Factory GetServiceFactoryOrDefault(Request request);
        IEnumerable<KV<object, Factory>> GetAllServiceFactories(Type serviceType, bool bothClosedAndOpenGenerics = false);
        Factory GetWrapperFactoryOrDefault(Type serviceType);
        Factory[] GetDecoratorFactoriesOrDefault(Type serviceType);
        Expression GetDecoratorExpressionOrDefault(Request request);
        Type GetWrappedType(Type serviceType, Type requiredServiceType);
        Expression GetConstantExpression(object item, Type itemType = null, bool throwIfStateRequired = false);
        bool ClearCache(Type serviceType, FactoryType? factoryType, object serviceKey);
    }

    /// <summary>
    /// Also IDisposable; Parent and Root link a context to the contexts above it.
    /// </summary>
    public interface IResolverContext : IResolver, IDisposable
    {
        bool IsDisposed { get; }
        IResolverContext Parent { get; }
        IResolverContext Root { get; }
        IScope SingletonScope { get; }
        IScopeContext ScopeContext { get; }
        IScope CurrentScope { get; }
        /// <summary>
        /// Returns a context that uses the given scope as its current scope.
        /// </summary>
        IResolverContext WithCurrentScope(IScope scope);
        void UseInstance(Type serviceType, object instance, IfAlreadyRegistered IfAlreadyRegistered, bool preventDisposal, bool weaklyReferenced, object serviceKey);
        void InjectPropertiesAndFields(object instance, string[] propertyAndFieldNames);
    }

    public interface IRegistrator
    {
        IEnumerable<ServiceRegistrationInfo> GetServiceRegistrations();
        void Register(Factory factory, Type serviceType, object serviceKey, IfAlreadyRegistered? ifAlreadyRegistered, bool isStaticallyChecked);
        bool IsRegistered(Type serviceType, object serviceKey, FactoryType factoryType, Func<Factory, bool> condition);
        void Unregister(Type serviceType, object serviceKey, FactoryType factoryType, Func<Factory, bool> condition);
    }

    public interface IResolver
    {
        /// <summary>
        /// The short overload takes only a type and the unresolved policy. The long one adds a
        /// service key, a required service type, a parent request and extra arguments.
        /// </summary>
        object Resolve(Type serviceType, IfUnresolved ifUnresolved);
        object Resolve(Type serviceType, object serviceKey, IfUnresolved ifUnresolved, Type requiredServiceType, Request preResolveParent, object[] args);
        /// <summary>
        /// Takes the same inputs as the long Resolve minus the unresolved policy, and returns a
        /// sequence instead of one object.
        /// </summary>
        IEnumerable<object> ResolveMany(Type serviceType, object serviceKey, Type requiredServiceType, Request preResolveParent, object[] args);
    }

    /// <summary>
    /// Parameterless delegate that produces an object when invoked.
    /// </summary>
    public delegate object CreateScopedValue();

    public interface IConvertibleToExpression
    {
        /// <summary>
        /// Takes a fallback converter from object to Expression alongside producing the
        /// implementer's own expression.
        /// </summary>
        Expression ToExpression(Func<object, Expression> fallbackConverter);
    }

    /// <summary>
    /// Unspecified is the first member and so has the value 0, which is what default(ErrorCheck)
    /// yields.
    /// </summary>
    public enum ErrorCheck
    {
        Unspecified,
        InvalidCondition,
        IsNull,
        IsNotOfType,
        TypeIsNotOfType,
        OperationThrows
    }

    /// <summary>
    /// Receives the resolver context it is invoked with and returns the object it creates.
    /// </summary>
    public delegate object FactoryDelegate(IResolverContext r);

    /// <summary>
    /// Picks a FactoryMethod for the given Request.
    /// </summary>
    public delegate FactoryMethod FactoryMethodSelector(Request request);

    /// <summary>
    /// Service is 0 and thus the default. IsRegistered and Unregister take this to tell services,
    /// decorators and wrappers apart.
    /// </summary>
    public enum FactoryType { Service, Decorator, Wrapper }
}
