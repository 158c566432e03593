/*
 * Language codes with Invalid as zero, so an unset value is invalid.
 */
namespace telvelio.shared
{
    enum LanguageCodes
    {
        Invalid = 0,        
        German = 1,
        English = 2
    }
}
