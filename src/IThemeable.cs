/*
 * Contract with one method, ThemeChanged, taking no arguments and returning nothing.
 */
namespace telvelio
{
    interface IThemeable
    {
        void ThemeChanged();
    }
}
