using System;
using System.Linq;
using System.Reflection;
using Zebra.Sdk.Comm;

namespace Zebra.Sdk.Util.Internal
{
    /// <summary>
    /// Loads classes that live outside this assembly, such as the card printer support, by
    /// reflection, so this assembly does not reference them.
    /// </summary>
    internal static class ReflectionUtil
    {
        /// <summary>
        /// Creates the reestablisher for a USB card printer from the loaded assembly that provides
        /// one: a class implementing <see cref="ConnectionReestablisher"/> whose constructor takes
        /// the connection and the threshold time in milliseconds.
        /// </summary>
        /// <exception cref="ConnectionException">If no loaded assembly provides one.</exception>
        public static ConnectionReestablisher LoadUsbCardConnectionReestablisher(UsbConnection connection, int thresholdTime)
        {
            Assembly self = typeof(ReflectionUtil).Assembly;
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies().Where(a => a != self && !a.IsDynamic))
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types.Where(t => t != null).ToArray();
                }
                foreach (Type type in types.Where(t => !t.IsAbstract && typeof(ConnectionReestablisher).IsAssignableFrom(t)))
                {
                    ConstructorInfo constructor = type.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                        .FirstOrDefault(c => c.GetParameters().Length == 2
                            && c.GetParameters()[0].ParameterType.IsAssignableFrom(typeof(UsbConnection))
                            && c.GetParameters()[1].ParameterType == typeof(int));
                    if (constructor != null)
                    {
                        return (ConnectionReestablisher)constructor.Invoke(new object[] { connection, thresholdTime });
                    }
                }
            }
            throw new ConnectionException("No card printer support is loaded to reestablish " + connection);
        }
    }
}
