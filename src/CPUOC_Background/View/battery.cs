/*
 * Declares an internal class that has no members or behaviour.
 */
namespace CPUOC_Background.View
{
    class battery
    {
    }
}
