using MovieMaker.Models.Interfaces;
using System.Text.Json;

namespace MovieMaker.Models
{
    public static class JsonExtensions
    {
        /// <summary>
        /// Serialises the object by its runtime type, so every member of a model is written.
        /// </summary>
        public static string ToJSON(this IJsonObject in_obj)
        {
            return JsonSerializer.Serialize(in_obj, in_obj.GetType());
        }

        public static T FromJSON<T>(this string in_str)
        {
            return JsonSerializer.Deserialize<T>(in_str);
        }
    }
}
