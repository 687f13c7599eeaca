/*
 * Declares reading, writing and deleting language packs, all through LanguagePackData.
 */
namespace Pritatro.Common.Communication.Pba
{
    public interface ILanguagePackSupport
    {
        LanguagePackData ReadLanguagePacksInfo();

        void WriteLanguagePacks(LanguagePackData langPackData);

        void DeleteLanguagePacks(LanguagePackData langPackData);
    }
}
