/*
 * Declares an empty internal helper class with no members.
 */
namespace Support.Bootstrap
{
	internal class BootstrapHelper
	{
	}
}
