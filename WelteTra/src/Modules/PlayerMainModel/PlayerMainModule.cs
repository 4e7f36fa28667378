using System;
using SelneTro.Infrastructure.Attributes;
using SelneTro.Infrastructure.Interfaces;
using WelteTra;
using SelneTro.Models.Interfaces;
using WelteTra.AppStart;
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
            // The timeline, the property panel, quick split and template mode resolve the player.
            AppContextManager.Instance.RegisterService<IPlay>(PlayerMainVM.PlayManager);
            // The timeline's Preview.* requests are answered by the same player.
            PreviewApi.Register(PlayerMainVM.PlayManager);
            Console.WriteLine(">> PlayerModule Initialize Complete.");
        }

    }
}
