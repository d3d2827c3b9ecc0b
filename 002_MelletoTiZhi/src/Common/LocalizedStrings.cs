using Melleto.TiZhi.Language;
namespace Melleto.TiZhi.Common
{
    /// <summary>
    /// Provides access to string resources.
    /// </summary>
    public class LocalizedStrings
    {
        /// <summary>
        /// Static, so every LocalizedStrings instance in XAML bindings hands out the same resource
        /// object.
        /// </summary>
        private static LangResource lanResource = new LangResource();

        public LocalizedStrings()
        {
        }

        /// <summary>
        /// Gets the strings resource for the application's current language.
        /// </summary>
        public LangResource LocalizedResource { get { return lanResource; } }
    }
}
