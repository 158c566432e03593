/*
 * Three browser choices, two named and a Default; AppleSafari is zero.
 */
namespace telvelio
{
    enum DefaultBrowser
    {
        AppleSafari,
        GoogleChrome,
        Default
    }
}
