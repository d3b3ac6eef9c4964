namespace Torleren.Common.Reflection
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;

    /// <summary>
    /// An assembly loaded by the <see cref="AssemblyLoader"/>, able to create the instances of its
    /// types that implement a given contract.
    /// </summary>
    public class VelleliaAssembly
    {
        private readonly Assembly assembly;

        /// <summary>
        /// Initializes a new instance of the <see cref="VelleliaAssembly"/> class.
        /// </summary>
        /// <param name="assembly">The loaded assembly.</param>
        public VelleliaAssembly(Assembly assembly)
        {
            ArgumentCheck.IsNotNull(assembly, "assembly");
            this.assembly = assembly;
        }

        /// <summary>
        /// Creates one instance of every public concrete type of the assembly that is assignable to
        /// <typeparamref name="T"/> and has a public parameterless constructor.
        /// </summary>
        /// <typeparam name="T">The contract the types must implement.</typeparam>
        /// <returns>The instances created.</returns>
        public T[] CreateInstances<T>()
        {
            List<T> instances = new List<T>();
            foreach (Type type in assembly.GetExportedTypes())
            {
                if (type.IsClass && !type.IsAbstract && !type.ContainsGenericParameters
                    && typeof(T).IsAssignableFrom(type) && type.GetConstructor(Type.EmptyTypes) != null)
                {
                    instances.Add((T)Activator.CreateInstance(type));
                }
            }
            return instances.ToArray();
        }
    }
}
