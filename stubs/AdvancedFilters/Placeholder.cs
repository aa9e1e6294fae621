// Stand-in for the AdvancedFilters namespace: src only names it in a using, so one placeholder type makes it exist.
namespace AdvancedFilters
{
	internal static class Placeholder
	{
	}
}
