using System;

namespace Melretro.SQLsafe.Common.ServiceLocator
{
    //============================================================================
    // Interface: IServiceLocator
    /// <summary>
    /// Defines methods that allow clients to register delegates that produce objects 
    /// that provide services in the application and to resolve objects that provide services.
    /// </summary>
    public interface IServiceLocator
    {
        //===================================================================
        // Method: Register
        /// <summary>
        /// Instructs the service locator to invoke the specified delegate when resolving an object 
        /// of type T.
        /// </summary>
        /// <typeparam name="T">Type of object to resolve.</typeparam>
        /// <param name="resolver">The delegate the service locator should invoke to resolve an object of type T.</param>
        void Register<T>(Func<T> resolver);

        //===================================================================
        // Method: Resolve
        /// <summary>
        /// Locates the service registered for type T.
        /// </summary>
        /// <typeparam name="T">Type of object requested.</typeparam>
        /// <returns>An object of type T.</returns>
        T Resolve<T>();

        //===================================================================
        // Method: RegisterInstance
        /// <summary>
        /// Instructs the service locator to store the object. 
        /// This instance will be returned when an object of type T is resolved.
        /// </summary>
        /// <typeparam name="T">Type of instance specified.</typeparam>
        /// <param name="obj">The object to return when an object of type T is resolved.</param>
        void RegisterInstance<T>(T obj);

        //===================================================================
        // Method: ResolveInstance
        /// <summary>
        /// Locates the object registered for type T.
        /// </summary>
        /// <typeparam name="T">Type of object requested.</typeparam>
        /// <returns>An object of type T.</returns>
        T ResolveInstance<T>();
    }
}
