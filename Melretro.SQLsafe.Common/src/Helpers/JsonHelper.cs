/*
 * Deserializes JSON text into an instance of a reference type with DataContractJsonSerializer, and
 * returns null for null or empty input. Any failure is logged with the target type and the full
 * JSON text, and the method returns null instead of throwing.
 */
using System;
using System.Runtime.Serialization.Json;
using Melretro.SQLsafe.Common.Extensions;

namespace Melretro.SQLsafe.Common.Helpers
{
    internal static class JsonHelper
    {
        public static T FromJSON<T>(string json) where T : class
        {
            if (string.IsNullOrEmpty(json)) return null;
            try
            {
                var serializer = new DataContractJsonSerializer(typeof(T));
                using (var ms = json.ToStream())
                {
                    return serializer.ReadObject(ms) as T;
                }
            }
            catch (Exception ex)
            {
                var message = $"JsonHelper.FromJSON<{typeof(T)}>({json})";
                ExceptionLogger.Log(message, ex);
                return null;
            }
        }
    }
}
