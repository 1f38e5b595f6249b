/*
 * Holds four fixed groups of sub-navigation entries and exposes each group through a getter. Each
 * entry is built once per instance from daa.eqy values, with null as its final argument. Only the
 * common group passes its second value through LanguageManager, so those labels are fixed when an
 * instance is created.
 */
using VelraNo.Helpers;
using VelraNo.Models;

namespace VelraNo.Data
{
    public class SubNavMenuData
    {
        /// <summary>
        /// Labels are translated while the instance is being constructed. A later language switch
        /// does not change them, so a new SubNavMenuData is needed to pick up the new language.
        /// </summary>
        private readonly SubNavItemModel[] _serviceCommonMenus =
        [
            new SubNavItemModel(daa.eqy.Mm(), LanguageManager.GetTranslatedText(daa.eqy.tP()), daa.eqy.bCZ(), null),
            new SubNavItemModel(daa.eqy.bfd(), LanguageManager.GetTranslatedText(daa.eqy.pg()), daa.eqy.BAG(), null),
            new SubNavItemModel(daa.eqy.bfE(), LanguageManager.GetTranslatedText(daa.eqy.bfe()), daa.eqy.bFu(), null),
            new SubNavItemModel(daa.eqy.bfF(), LanguageManager.GetTranslatedText(daa.eqy.ph()), daa.eqy.bce(), null),
            new SubNavItemModel(daa.eqy.bff(), LanguageManager.GetTranslatedText(daa.eqy.pK()), daa.eqy.BAc(), null),
            new SubNavItemModel(daa.eqy.bfG(), LanguageManager.GetTranslatedText(daa.eqy.pL()), daa.eqy.BAa(), null),
            new SubNavItemModel(daa.eqy.bfg(), LanguageManager.GetTranslatedText(daa.eqy.pM()), daa.eqy.azy(), null),
        ];

        /// <summary>
        /// These entries pass their second value untranslated. The first entry reuses the same
        /// value for its second and third arguments.
        /// </summary>
        private readonly SubNavItemModel[] _serviceLanguageMenus =
        [
            new SubNavItemModel(daa.eqy.nB(), daa.eqy.pv(), daa.eqy.pv(), null),
            new SubNavItemModel(daa.eqy.tu(), daa.eqy.pw(), daa.eqy.bcp(), null),
            new SubNavItemModel(daa.eqy.aXj(), daa.eqy.bDh(), daa.eqy.bDI(), null),
            new SubNavItemModel(daa.eqy.aXK(), daa.eqy.bDJ(), daa.eqy.bDj(), null),
            new SubNavItemModel(daa.eqy.tw(), daa.eqy.UD(), daa.eqy.bDL(), null),
            new SubNavItemModel(daa.eqy.tX(), daa.eqy.Ud(), daa.eqy.bdc(), null),
            new SubNavItemModel(daa.eqy.tx(), daa.eqy.bfH(), daa.eqy.bER(), null),
            new SubNavItemModel(daa.eqy.tW(), daa.eqy.Uf(), daa.eqy.bEb(), null),
            new SubNavItemModel(daa.eqy.tv(), daa.eqy.UF(), daa.eqy.bED(), null),
        ];

        /// <summary>
        /// As in the language group, these labels skip translation.
        /// </summary>
        private readonly SubNavItemModel[] _serviceDatabaseMenus =
        [
            new SubNavItemModel(daa.eqy.bfh(), daa.eqy.qx(), daa.eqy.bcc(), null),
            new SubNavItemModel(daa.eqy.tZ(), daa.eqy.Pu(), daa.eqy.ayy(), null),
            new SubNavItemModel(daa.eqy.tY(), daa.eqy.PV(), daa.eqy.aZO(), null),
            new SubNavItemModel(daa.eqy.tz(), daa.eqy.Pv(), daa.eqy.azM(), null),
            new SubNavItemModel(daa.eqy.ty(), daa.eqy.RA(), daa.eqy.BAK(), null),
        ];

        /// <summary>
        /// This group has two entries, also untranslated.
        /// </summary>
        private readonly SubNavItemModel[] _serviceAiMenus =
        [
            new SubNavItemModel(daa.eqy.aVh(), daa.eqy.ok(), daa.eqy.bcf(), null),
            new SubNavItemModel(daa.eqy.aPH(), daa.eqy.aPG(), daa.eqy.aYm(), null),
        ];

        /// <summary>
        /// Returns the field's own array, not a copy. Elements a caller replaces are seen by every
        /// later reader of this instance, and the other three getters behave the same way.
        /// </summary>
        public SubNavItemModel[] ServiceCommonMenus => _serviceCommonMenus;

        public SubNavItemModel[] ServiceLanguageMenus => _serviceLanguageMenus;

        public SubNavItemModel[] ServiceDatabaseMenus => _serviceDatabaseMenus;

        public SubNavItemModel[] ServiceAiMenus => _serviceAiMenus;
    }
}
