/*
 * Builds a MusicSetingView and hands it to the navigation service on Initialize; no menu command
 * is registered and no view reference is kept.
 */
using SelneTro.Infrastructure.Interfaces;

namespace WelteTra.Modules.MusicSetingModule
{
    class MusicSetingModule
    {
        #region Field
        private readonly INavigationService m_navService;
        #endregion

        #region Constructor

        public MusicSetingModule(INavigationService nav)
        {
            m_navService = nav;
        }
        #endregion
        public int SortIndex => 999;

        public void Initialize()
        {
            // A new view is built on every Initialize call.
            MusicSetingView tempView = new MusicSetingView();

            m_navService.LoadModuleView(tempView);
        }
    }
}
