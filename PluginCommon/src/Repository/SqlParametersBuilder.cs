using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Reflection;

namespace PluginCommon.Repository.Helpers
{
    /// <summary>
    /// Turns a filter or model object into stored procedure parameters: one @PropertyName parameter
    /// per public readable property of the object's runtime type, a null value sent as DBNull.
    /// </summary>
    public static class SqlParametersBuilder
    {
        public static SqlParameter[] GetParametersFromObject(object parametersObject)
        {
            var parameters = new List<SqlParameter>();
            if (parametersObject == null)
            {
                return parameters.ToArray();
            }
            foreach (PropertyInfo property in parametersObject.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (!property.CanRead || property.GetIndexParameters().Length > 0)
                {
                    continue;
                }
                parameters.Add(new SqlParameter("@" + property.Name, property.GetValue(parametersObject, null) ?? DBNull.Value));
            }
            return parameters.ToArray();
        }
    }
}
