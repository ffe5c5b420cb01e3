/*
 * Runs stored procedures generically. Each call opens its own connection, turns a parameter object
 * into SqlParameters through SqlParametersBuilder, and then streams rows, maps one row, or runs a
 * non-query. The ProcessMultiple overloads are iterators, so nothing runs until the result is
 * enumerated, and the connection and reader stay open until the enumeration finishes or the
 * enumerator is disposed.
 */
using System.Collections.Generic;
using Melretro.CoreServices.Repository;
using Melretro.CoreServices.Repository.Helpers;
using System.Data.SqlClient;
using PluginCommon.Repository.Helpers;

namespace Melretro.CoreServices.Helpers
{
    public class SqlRepositoryHelper
    {
        public static IEnumerable<string> ProcessMultiple(string qry, object parametersObject)
        {
            using (SqlConnection cnn = RepositoryManager.OpenConnection()) 
            {
                var parameters = SqlParametersBuilder.GetParametersFromObject(parametersObject);
                using (var reader = cnn.ExecuteStoredProcedureQueryR(qry, parameters))
                {
                    while (reader.Read())
                    {
                        // Yields column 0 of each row as a string. GetString throws on a NULL cell
                        // or a column that is not a string.
                        yield return reader.GetString(0);
                    }
                }
            }
        }

        public static IEnumerable<string> ProcessMultiple(string qry)
        {
            using (SqlConnection cnn = RepositoryManager.OpenConnection())
            using (var reader = cnn.ExecuteStoredProcedureQueryR(qry))
            {
                while (reader.Read())
                {
                    yield return reader.GetString(0);
                }
            }
        }

        public static IEnumerable<T> ProcessMultiple<T>(string qry)
            where T : new()
        {
            // Uses the same path as the parameterised overload, but with a null parameters object.
            return ProcessMultiple<T>(qry, null);
        }

        public static IEnumerable<T> ProcessMultiple<T>(string qry, object parametersObject)
            where T : new()
        {
            using (SqlConnection cnn = RepositoryManager.OpenConnection())
            {
                var parameters = SqlParametersBuilder.GetParametersFromObject(parametersObject);
                using (var reader = cnn.ExecuteStoredProcedureQueryR(qry, parameters))
                {
                    while (reader.Read())
                    {
                        // Each row is mapped into a new T by ReaderToModelMapper.
                        yield return ReaderToModelMapper.Map<T>(reader);
                    }
                }
            }
        }

        public static T ProcessSingle<T>(string qry, object parametersObject)
            where T : new()
        {
            using (SqlConnection cnn = RepositoryManager.OpenConnection())
            {
                var parameters = SqlParametersBuilder.GetParametersFromObject(parametersObject);
                using (var reader = cnn.ExecuteStoredProcedureQueryR(qry, parameters))
                {
                    // Only the first row is read, and any further rows are ignored. For an empty
                    // result HasRows is false, so the method returns default(T), which is null for
                    // reference types.
                    reader.Read();
                    if (!reader.HasRows)
                    {
                        return default(T);
                    }

                    return ReaderToModelMapper.Map<T>(reader);
                }
            }
        }

        /// <summary>
        /// Insert/update and delete share one path through ExecuteNonQuery, which runs the
        /// procedure on its own connection.
        /// </summary>
        public static void ProcessInsertUpdate(string qry, object parametersObject)
        {
            ExecuteNonQuery(qry, parametersObject);
        }

        public static void ProcessDelete(string qry, object parametersObject)
        {
            ExecuteNonQuery(qry, parametersObject);
        }

        private static void ExecuteNonQuery(string qry, object parametersObject)
        {
            using (SqlConnection cnn = RepositoryManager.OpenConnection())
            {
                var parameters = SqlParametersBuilder.GetParametersFromObject(parametersObject);

                SqlServerHelper.ExecuteNonQueryStoredProc(cnn, qry, parameters);   
            }
        }
    }
}
