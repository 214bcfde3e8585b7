/*
 * Describes a selectable world by title and file name; ToString appends an asterisk for system
 * worlds.
 */
namespace TelraNix.Bastille
{
    class WorldDescriptor
    {
        public string Title;
        public string FileName;
        public bool IsSystemWorld;

        public override string ToString()
        {
            return this.Title + (this.IsSystemWorld ? "*" : "");
        }
    }
}
