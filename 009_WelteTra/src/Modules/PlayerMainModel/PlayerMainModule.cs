using System;
using System.ComponentModel.Composition;
using SelneTro.Infrastructure.Attributes;
using SelneTro.Infrastructure.Interfaces;
using SelneTro.Resource.DataSources;
using WelteTra;
using SelneTro.Models.Model;
using System.Windows;

namespace WelteTra.Modules.PlayerMainModel
{
    /// <summary>
    /// Module entry that creates the main player view and hands it to the navigation service.
    /// </summary>
    public class PlayerMainModule : IModule
    {
        private readonly INavigationService m_navService;

        [Setup]
        public PlayerMainModule(INavigationService nav)
        {
            this.m_navService = nav;
        }

        public int SortIndex
        {
            // Fixed sort index 999, used to order this module among the others.
            get { return 999; }
        }

        public void Initialize()
        {
            PlayerMainView playerMainModule = new PlayerMainView();
            this.m_navService.LoadModuleView(playerMainModule);
            Console.WriteLine(">> PlayerModule Initialize Complete.");
        }

    }
}
