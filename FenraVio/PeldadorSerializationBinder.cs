using System;
using System.Collections;
using System.Data;
using System.Runtime.Serialization;

namespace FenraVio
{
    /// <summary>
    /// Lets a BinaryFormatter build only the types that the service and its callers send each
    /// other: a command with its parameters, a data table, or an exception with its data and
    /// database errors. Any other type in the stream throws a SerializationException.
    /// </summary>
    public class PeldadorSerializationBinder : SerializationBinder
    {
        private static readonly Type exceptionDataType = new Exception().Data.GetType();

        public override Type BindToType(string assemblyName, string typeName)
        {
            Type type = Type.GetType(typeName + ", " + assemblyName);
            if (type != null && (type == typeof(PeldadorDatabaseCommand) || type == typeof(PeldadorDatabaseCommand.Parameter)
                || type == typeof(ArrayList) || type == typeof(Guid) || type == typeof(TimeSpan)
                || type == typeof(DataTable) || type == typeof(Version)
                || typeof(Exception).IsAssignableFrom(type) || type.Namespace == "System.Data.OleDb"
                || type == exceptionDataType || type.DeclaringType == exceptionDataType))
            {
                return type;
            }
            throw new SerializationException("Type not expected in the stream: " + typeName);
        }
    }
}
