/*
 * Supported language codes; NONE comes first, so it is the default zero value.
 */
namespace BrataRen.Framework.Core
{
    public enum Language
    {
        NONE,
        DE,
        EN,
        ES,
        FR,
        IT,
        PT_BR,
        RU,
        TR,
    }
}
