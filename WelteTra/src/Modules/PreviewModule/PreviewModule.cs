/*
 * When initialized, creates a PreviewPlayer and hands it to the navigation service to load as a
 * module view. The navigation service comes in through the constructor marked [Setup], and the
 * module sorts at 999.
 */
using SelneTro.Infrastructure.Attributes;
using SelneTro.Infrastructure.Interfaces;
using System;

namespace WelteTra.Modules.PreviewModule
{
    public class PreviewModule : IModule
    {
        private readonly INavigationService m_navService;

        public int SortIndex
        {
            get
            {
                return 999;
            }
        }


        [Setup]
        public PreviewModule(INavigationService nav)
        {
            this.m_navService = nav;
        }

        public void Initialize()
        {
            PreviewPlayer previewPlayer = new PreviewPlayer();
            m_navService.LoadModuleView(previewPlayer);
            Console.WriteLine(">> PreviewModule Initialize Complete.");
        }

    }
}
