// Stand-in for the SimpleJSON namespace: src only names it in a using, so one placeholder type makes it exist.
namespace SimpleJSON
{
	internal static class Placeholder
	{
	}
}
