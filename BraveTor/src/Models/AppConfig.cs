/*
 * Holds an optional configurations folder name and an optional app properties file name.
 */
namespace BraveTor.Models
{
    public class AppConfig
    {
        public string? ConfigurationsFolder { get; set; }
        public string? AppPropertiesFileName { get; set; }
    }
}
