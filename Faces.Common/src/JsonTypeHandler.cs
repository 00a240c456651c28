/*
 * Lets Dapper store a property as a JSON text column and rebuild it on read with Newtonsoft.Json.
 */
using Dapper;
using Newtonsoft.Json;
using System.Data;

namespace Faces.Common
{
    public class JsonTypeHandler : SqlMapper.ITypeHandler
    {
        /// <summary>
        /// A column value that is not a string reaches the deserializer as null through the as
        /// cast.
        /// </summary>
        public object Parse(System.Type destinationType, object value)
        {
            return JsonConvert.DeserializeObject(value as string, destinationType);
        }

        public void SetValue(IDbDataParameter parameter, object value)
        {
            parameter.Value = JsonConvert.SerializeObject(value);
        }
    }
}
