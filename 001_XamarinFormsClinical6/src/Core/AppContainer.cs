/*
 * Holds the app's Autofac container: services, view models and pages are resolved from here.
 */
using System;
using Autofac;

namespace Xamarin.Forms.Clinical6.Core
{
    public class AppContainer
    {
        public static AppContainer Current { get; } = new AppContainer();

        public IContainer Container { get; private set; }

        public void Initialize(Action<ContainerBuilder> configure)
        {
            var builder = new ContainerBuilder();
            configure(builder);
            Container = builder.Build();
        }

        public T Resolve<T>() => Container.Resolve<T>();
    }
}
