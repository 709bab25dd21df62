/*
 * Desktop variant of the ride menu, using MenuScreen's layout unchanged.
 */
namespace Sydenor.UI.Training.Menu
{
    public class MenuScreenDesktop : MenuScreen
    {
    }
}
