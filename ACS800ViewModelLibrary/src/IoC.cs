/*
 * Holds one static Ninject kernel for the library. Setup binds ApplicationViewModel to a single
 * instance created at that moment, so Setup must run before Application is read; after that, every
 * Application read returns that same object.
 */
using Ninject;

namespace ACS800ViewModelLibrary
{
    public static class IoC
    { 
        public static ApplicationViewModel Application => Get<ApplicationViewModel>();
        public static IKernel Kernel { get; private set; } = new StandardKernel();

        public static void Setup()
        {
            BindViewModels();
        }

        private static void BindViewModels()
        {
            Kernel.Bind<ApplicationViewModel>().ToConstant(new ApplicationViewModel());
        }

        public static T Get<T>()
        {
            return Kernel.Get<T>();
        }
    }
}
