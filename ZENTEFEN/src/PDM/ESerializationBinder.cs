using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace ZENTEFEN.PDM
{
    /// <summary>
    /// Binds, when a file is read, only the types that the program's files hold: those of this framework and of the
    /// assemblies built on it, the framework types that their fields use, and arrays, generics and enums of these.
    /// Any other type that a file names is refused with a SerializationException.
    /// </summary>
    public class ESerializationBinder : SerializationBinder
    {
        static readonly Type[] frameworkTypes = { typeof(object), typeof(string), typeof(DateTime), typeof(Version), typeof(Nullable<>),
            typeof(List<>), typeof(Dictionary<,>), typeof(KeyValuePair<,>), typeof(System.Drawing.Color), typeof(System.Drawing.Image), typeof(System.Drawing.Bitmap) };

        public override Type BindToType(string assemblyName, string typeName)
        {
            Type type = Type.GetType(typeName + ", " + assemblyName, false);
            if (type == null || !IsAllowed(type))
                throw new SerializationException(string.Format("Der Typ {0} ({1}) ist in dieser Datei nicht zulässig.", typeName, assemblyName));
            return type;
        }

        public static bool IsAllowed(Type type)
        {
            if (type.IsArray)
                return IsAllowed(type.GetElementType());
            if (type.IsGenericType && !type.IsGenericTypeDefinition)
                return IsAllowed(type.GetGenericTypeDefinition()) && type.GetGenericArguments().All(IsAllowed);
            string framework = typeof(ESerializationBinder).Assembly.GetName().Name;
            return type.IsPrimitive || type.IsEnum || frameworkTypes.Contains(type)
                || type.Assembly.GetName().Name == framework || type.Assembly.GetReferencedAssemblies().Any(a => a.Name == framework)
                // the comparer that a Dictionary keeps
                || (type.Assembly == typeof(object).Assembly && type.BaseType != null && type.BaseType.IsGenericType && type.BaseType.GetGenericTypeDefinition() == typeof(EqualityComparer<>));
        }
    }
}
