using System;
using System.Collections.Generic;
using System.Reflection;

namespace Zebra.Sdk.Comm.Internal
{
    /// <summary>
    /// Builds connections from connection strings, through the connection types registered with
    /// <see cref="AddConnectionType"/>. Each type's constructor taking a <see cref="ConnectionInfo"/>
    /// either claims the string or throws <see cref="NotMyConnectionDataException"/>.
    /// </summary>
    internal static class ConnectionBuilderInternal
    {
        private static readonly List<Type> connectionTypes = new List<Type>();

        /// <summary>
        /// Registers a connection type (a <see cref="Type"/>); types are tried in registration order.
        /// </summary>
        public static void AddConnectionType(object c)
        {
            Type type = (Type)c;
            lock (connectionTypes)
            {
                if (!connectionTypes.Contains(type))
                {
                    connectionTypes.Add(type);
                }
            }
        }

        /// <summary>
        /// Builds a closed connection from <paramref name="descriptionString"/>. When several types
        /// claim the string, the first whose connection opens is returned.
        /// </summary>
        /// <exception cref="ConnectionException">If no type claims the string, or none of several opens.</exception>
        public static Connection Build(string descriptionString)
        {
            List<Type> types;
            lock (connectionTypes)
            {
                types = new List<Type>(connectionTypes);
            }

            List<Connection> candidates = new List<Connection>();
            ConnectionException failure = null;
            foreach (Type type in types)
            {
                ConstructorInfo constructor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                    null, new Type[] { typeof(ConnectionInfo) }, null);
                if (constructor == null)
                {
                    continue;
                }
                try
                {
                    candidates.Add((Connection)constructor.Invoke(new object[] { new ConnectionInfo(descriptionString) }));
                }
                catch (TargetInvocationException e) when (e.InnerException is NotMyConnectionDataException)
                {
                }
                catch (TargetInvocationException e)
                {
                    failure = failure ?? (e.InnerException as ConnectionException ?? new ConnectionException(e.InnerException.Message, e.InnerException));
                }
            }

            if (candidates.Count == 0)
            {
                throw failure ?? new ConnectionException("Connection string '" + descriptionString + "' is not a supported connection type");
            }
            if (candidates.Count == 1)
            {
                return candidates[0];
            }

            foreach (Connection candidate in candidates)
            {
                try
                {
                    candidate.Open();
                    candidate.Close();
                    return candidate;
                }
                catch (ConnectionException e)
                {
                    failure = e;
                }
            }
            throw new ConnectionException("Could not open a connection to '" + descriptionString + "': " + failure.Message, failure);
        }
    }
}
