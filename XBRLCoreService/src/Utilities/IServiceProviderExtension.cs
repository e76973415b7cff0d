/*
 * Returns the registered T whose runtime type is exactly V, ignoring subclasses of V, or null if
 * there is none.
 */
using System;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;

namespace XBRLCoreService.Utilities
{
    public static class IServiceProviderExtension
    {
        public static V GetService<T,V>(this IServiceProvider serviceProvider)
            where V: T
        {
            var services = serviceProvider.GetServices<T>();
            return (V)services.FirstOrDefault(x => x.GetType() == typeof(V));
        }
    }
}
