namespace TelraNix.Bastille.Editor
{
    /// <summary>
    /// Names of the regions for the editor's lists.
    /// </summary>
    static class RegionSelectorMenu
    {
        /// <summary>
        /// The short label of a region in the stage layout: In, Hub, S1 to S8, Fin.
        /// </summary>
        public static string GetRegionTypePrefix(RegionTypes regionType)
        {
            switch (regionType)
            {
                case RegionTypes.Intro:
                    return "In";
                case RegionTypes.MainHub:
                    return "Hub";
                case RegionTypes.FinalStage:
                    return "Fin";
                default:
                    // Every other type is labelled by its numeric value; a value of 3 gives "S3".
                    return "S" + (int)regionType;
            }
        }
    }
}
