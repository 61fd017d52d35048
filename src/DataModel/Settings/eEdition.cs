/*
 * The two game editions. Classic is the default value.
 */
namespace Shared.DataModel.Settings
{
    public enum eEdition
    {
        Classic,
        Definitive
    }
}
