// Stand-in for the maker's framework (GALREVAN.Framework.Configuration): typed settings from configuration.
using Microsoft.Extensions.Configuration;

namespace GALREVAN.Framework.Configuration;

public static class ConfigurationExtensions
{
    public static T? GetSetting<T>(this IConfiguration configuration, string key)
        where T : class
    {
        return configuration.GetSection(key).Get<T>();
    }
}
