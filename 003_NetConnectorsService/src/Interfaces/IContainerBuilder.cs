/*
 * Contract for creating an Autofac IContainer.
 */
using Autofac;

namespace NetConnectors.Interfaces
{
    public interface IContainerBuilder
    {
        IContainer Create();
    }
}
