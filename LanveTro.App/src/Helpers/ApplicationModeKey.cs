/*
 * Names the application modes with explicit numeric values starting at one.
 */
namespace LanveTro.App.Helpers
{
    public enum ApplicationModeKey
    {
        Production = 1,
        Test = 2,
        Development = 3
    }
}
