/*
 * User settings: only the default edition, which version lookup reads.
 */
namespace Shared.DataModel.Settings
{
    public class Preferences
    {
        public eEdition DefaultEdition { get; set; }
    }
}
