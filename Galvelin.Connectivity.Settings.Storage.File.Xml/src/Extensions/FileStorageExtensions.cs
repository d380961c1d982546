/*
 * Merges the JSON sections of one raw property set into another, with the values from the second
 * set winning on shared keys.
 */
using Galvelin.Common.Templates;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Galvelin.Connectivity.Settings.Storage.File.Xml.Extensions
{
    public static class FileStorageExtensions
    {
        /// <summary>
        /// Only the five JSON sections are merged. Version, IsDebug and CountOfParallelThread in
        /// inStorage keep their values.
        /// </summary>
        public static void Merge(this IRawConnectivityProperties inStorage, IRawConnectivityProperties fromStorage)
        {
            var searchJson = inStorage.SearchSettingsJson.MergeJsonString(fromStorage.SearchSettingsJson);
            var loginsJson = inStorage.LoginsSettingsJson.MergeJsonString(fromStorage.LoginsSettingsJson);
            var proxyJson = inStorage.ProxySettingsJson.MergeJsonString(fromStorage.ProxySettingsJson);
            var webJson = inStorage.WebServiceSettingsJson.MergeJsonString(fromStorage.WebServiceSettingsJson);
            var additionalJson = inStorage.AdditionalSettingsJson.MergeJsonString(fromStorage.AdditionalSettingsJson);

            inStorage.SearchSettingsJson = searchJson;
            inStorage.LoginsSettingsJson = loginsJson;
            inStorage.ProxySettingsJson = proxyJson;
            inStorage.WebServiceSettingsJson = webJson;
            inStorage.AdditionalSettingsJson = additionalJson;
        }
    }

    public static class StringExtensions
    {
        /// <summary>
        /// A null or empty withStr returns jsonStr unchanged; a null or empty jsonStr returns
        /// withStr.
        /// </summary>
        public static string MergeJsonString(this string jsonStr, string withStr)
        {
            if (withStr.IsNullOrEmpty())
            {
                return jsonStr;
            }

            if (jsonStr.IsNullOrEmpty())
            {
                return withStr;
            }

            // JObject.Parse throws when a string is not a JSON object, for example an array or
            // invalid text, and no merge happens.
            var jsonDest = JObject.Parse(jsonStr);
            var jsonToMerge = JObject.Parse(withStr);
            // Objects are merged key by key, recursively. Arrays are replaced whole rather than
            // joined: {"hosts":[1,2],"port":80} merged with {"hosts":[3]} gives
            // {"hosts":[3],"port":80}.
            jsonDest.Merge(jsonToMerge, new JsonMergeSettings
            {
                MergeArrayHandling = MergeArrayHandling.Replace
            });
            // The result is re-serialized with indentation, so even compact input comes back
            // spread over several lines.
            return jsonDest.ToString(Formatting.Indented);
        }
    }
}
