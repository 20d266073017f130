/*
 * Declares an empty class with no members or behavior.
 */
namespace War3Fix
{
    public class PlaceholderClass
    {

    }
}
