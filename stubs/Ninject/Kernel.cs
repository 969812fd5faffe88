// Stand-in for the Ninject package (not served here), written from what IoC.cs calls: a kernel
// that binds a type to a constant and resolves it.
using System;
using System.Collections.Generic;

namespace Ninject
{
    public interface IKernel
    {
        Binding<T> Bind<T>();

        T Get<T>();
    }

    public class Binding<T>
    {
        readonly Dictionary<Type, object> bindings;

        internal Binding(Dictionary<Type, object> bindings)
        {
            this.bindings = bindings;
        }

        public void ToConstant(T value)
        {
            bindings[typeof(T)] = value;
        }
    }

    public class StandardKernel : IKernel
    {
        readonly Dictionary<Type, object> bindings = new Dictionary<Type, object>();

        public Binding<T> Bind<T>()
        {
            return new Binding<T>(bindings);
        }

        public T Get<T>()
        {
            if (!bindings.TryGetValue(typeof(T), out object value))
                throw new InvalidOperationException("No binding for " + typeof(T).FullName);
            return (T)value;
        }
    }
}
