using System;
using System.Reflection;

namespace IXBERO.Core.Utilities
{
    public static class TypeExtensionsWS
    {
        /// <summary>
        /// The reflection view of a type that every platform's runtime offers.
        /// </summary>
        public static TypeInfo GetCompatibleTypeInfo(Type type)
        {
            return type.GetTypeInfo();
        }
    }
}
