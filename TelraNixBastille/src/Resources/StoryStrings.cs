using System.Globalization;
using System.Resources;

namespace TelraNix.Bastille
{
    /// <summary>
    /// The texts of the story, from StoryStrings.resx and its translations.
    /// </summary>
    internal class StoryStrings
    {
        /// <summary>
        /// The base name must match the StoryStrings resource name, or every lookup fails.
        /// </summary>
        public static readonly ResourceManager ResourceManager = new ResourceManager("TelraNix.Bastille.StoryStrings", typeof(StoryStrings).Assembly);

        /// <summary>
        /// This is separate from MenuStrings.Culture, so both need setting to switch the whole
        /// game's language.
        /// </summary>
        public static CultureInfo Culture { get; set; }

        public static string IntroImprisoned
        {
            get { return ResourceManager.GetString("IntroImprisoned", Culture); }
        }
    }
}
