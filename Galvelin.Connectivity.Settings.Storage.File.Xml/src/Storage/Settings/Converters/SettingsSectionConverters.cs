/*
 * Converts each settings section between its object and the JSON text it is stored as. SectionJson
 * does the plain round trip for the search, proxy and web service sections. The logins converter
 * also uses it, except for version 1: that older layout is read and written by hand with JObject,
 * which maps the field names and turns the licence list into and out of one comma-joined string.
 * Blank or null input gives a new default section rather than null.
 */
using System.Linq;
using Galvelin.Connect;
using Galvelin.Connectivity.Core.Settings;
using Galvelin.Connectivity.Core.Settings.Logins;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace Galvelin.Connectivity.Settings.Storage.Settings.Converters
{
    /// <summary>
    /// Each settings section is stored as one JSON object; a missing or blank section gives the
    /// defaults.
    /// </summary>
    internal static class SectionJson
    {
        public static T FromJson<T>(string json) where T : new()
        {
            // Blank text and the JSON literal null both give a new default instance, so callers
            // never receive null. Malformed JSON still throws from the deserializer.
            return string.IsNullOrWhiteSpace(json) ? new T() : JsonConvert.DeserializeObject<T>(json) ?? new T();
        }

        public static string ToJson<T>(T section) where T : new()
        {
            // A null section is written as the defaults of a new instance. StringEnumConverter
            // stores enums by name, so stored files keep reading back only while the enum member
            // names stay the same.
            return JsonConvert.SerializeObject(section == null ? new T() : section, Formatting.Indented, new StringEnumConverter());
        }
    }

    public static class SearchSettingsConverter
    {
        public static SearchSettings FromJson(string json) => SectionJson.FromJson<SearchSettings>(json);

        public static string ToJson(SearchSettings settings) => SectionJson.ToJson(settings);
    }

    public static class ProxySettingsConverter
    {
        public static ProxySettings FromJson(string json) => SectionJson.FromJson<ProxySettings>(json);

        public static string ToJson(ProxySettings settings) => SectionJson.ToJson(settings);
    }

    public static class WebServiceSettingsConverter
    {
        public static WebServiceSettings FromJson(string json) => SectionJson.FromJson<WebServiceSettings>(json);

        public static string ToJson(WebServiceSettings settings) => SectionJson.ToJson(settings);
    }

    /// <summary>
    /// Version 2 stores the logins as they are: {"Logins":[{"PostOfficeType","Name","Password",
    /// "Licenses":[...],"ResourceUrl","PersonalProfile"}]}. Version 1, the older layout, stores
    /// {"PostOfficeLogins":[{"PostOfficeEnvironment","Login","Password","Licenses":"A, B","WebServiceUrl"}]}
    /// and has no personal profile.
    /// </summary>
    public static class LoginsSettingsConverter
    {
        private const string V1_LOGINS = "PostOfficeLogins";

        public static LoginsSettings FromJson(string json, int version)
        {
            // Every version other than 1 takes the plain layout, including 0 and higher numbers.
            if (version != 1)
            {
                return SectionJson.FromJson<LoginsSettings>(json);
            }

            var settings = new LoginsSettings();
            if (string.IsNullOrWhiteSpace(json))
            {
                return settings;
            }

            // A document without the PostOfficeLogins key gives an empty array and so no logins.
            // Text that is not a JSON object throws from JObject.Parse.
            foreach (var item in JObject.Parse(json)[V1_LOGINS] ?? new JArray())
            {
                // The name is parsed ignoring case. A missing or unknown environment name throws.
                var type = item.Value<string>("PostOfficeEnvironment").ToEnum<PostOfficeEnvironmentTypeEnum>();
                // SetLicenses receives the stored comma-joined text, such as "A, B", in the form
                // that ToJson below writes.
                settings.Add(new PostOfficeLogin(type, item.Value<string>("Login"), item.Value<string>("Password"))
                {
                    ResourceUrl = item.Value<string>("WebServiceUrl")
                }.SetLicenses(item.Value<string>("Licenses")));
            }

            return settings;
        }

        public static string ToJson(LoginsSettings settings, int version)
        {
            if (version != 1)
            {
                return SectionJson.ToJson(settings);
            }

            // A null settings object is written as an empty login list. Each login's personal
            // profile has no field here and is lost when saving as version 1.
            var logins = (settings ?? new LoginsSettings()).Logins.Select(login => new JObject
            {
                ["PostOfficeEnvironment"] = login.PostOfficeType.ToString(),
                ["Login"] = login.Name,
                ["Password"] = login.Password,
                ["Licenses"] = string.Join(", ", login.Licenses),
                ["WebServiceUrl"] = login.ResourceUrl
            });
            // An empty login list still writes the key, with an empty array.
            return new JObject { [V1_LOGINS] = new JArray(logins) }.ToString(Formatting.Indented);
        }

        /// <summary>
        /// This is a string extension so the name can be parsed inline. The struct constraint does
        /// not make T an enum, and Enum.Parse throws if it is not one.
        /// </summary>
        private static T ToEnum<T>(this string value) where T : struct
        {
            return (T)System.Enum.Parse(typeof(T), value, true);
        }
    }
}
