/*
 * Hands a new TransitionSetView to the injected navigation service when Initialize is called;
 * SortIndex always reports 999.
 */
using SelneTro.Infrastructure.Interfaces;

namespace WelteTra.Modules.TransitionSetModule
{
    public class TransitionSetModule
    {
        private readonly INavigationService m_navService;

        public TransitionSetModule(INavigationService nav)
        {
            m_navService = nav;
        }

        public int SortIndex
        {
            get
            {
                return 999;
            }
        }

        public void Initialize()
        {
            var view = new TransitionSetView();
            m_navService.LoadModuleView(view);
        }
    }
}
