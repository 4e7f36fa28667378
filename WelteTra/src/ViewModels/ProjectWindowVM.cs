/*
 * Backs the recent-projects window. It loads up to RecentCount newest projects once, at
 * construction. Its commands reach the rest of the application only through MvvmLight Messenger
 * messages under string tokens: two switch the view between grid and thumbnails, and new-project
 * and open-project both close the window. Opening also sends the project's save path to whoever
 * listens on MessageTokenType.OpenProject.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using GalaSoft.MvvmLight.Messaging;
using SelneTro.Bll.Repostories;
using SelneTro.Common.Base;
using SelneTro.Models.Base;
using SelneTro.Models.Model.EnumType;
using SelneTro.Models.Model.ProjectManagementModel;

namespace WelteTra.ViewModels
{
    /// <summary>
    /// The recent-projects window: the newest projects, the view switch messages the window
    /// listens to, and opening a project.
    /// </summary>
    public class ProjectWindowVM : ViewModelBase
    {
        private const int RecentCount = 50;
        private string m_searchTxt = string.Empty;

        public ProjectWindowVM(string adUrl)
        {
            AdUrl = adUrl;
            List<RecentProjectModel> recent = RecentProjectRepository.GetTopN(RecentCount);
            // A null result from the repository becomes an empty collection, so bindings always
            // get a list; it is not reloaded afterwards.
            Projects = new ObservableCollection<RecentProjectModel>(recent ?? new List<RecentProjectModel>());

            CmdDetails = new CommandBase(o => Messenger.Default.Send<string>("GridView", "Token_DoDetails"));
            CmdThumbnail = new CommandBase(o => Messenger.Default.Send<string>("ImageView", "Token_DoThumbnial"));
            // CanExecute is true only when the command parameter is a RecentProjectModel, so a
            // bound button with nothing selected stays disabled; OpenProject checks the type again
            // anyway.
            CmdOpenProject = new CommandBase(OpenProject, o => o is RecentProjectModel);
            // New project only closes the window and sends nothing else.
            CmdNewProject = new CommandBase(o => Messenger.Default.Send<string>(string.Empty, "Token_Close_ProjectWindow"));
        }

        public string AdUrl { get; }

        public ObservableCollection<RecentProjectModel> Projects { get; }

        public string SearchTxt
        {
            get { return m_searchTxt; }
            set { SetProperty(ref m_searchTxt, value); }
        }

        public ICommand CmdDetails { get; }
        public ICommand CmdThumbnail { get; }
        public ICommand CmdOpenProject { get; }
        public ICommand CmdNewProject { get; }

        private void OpenProject(object parameter)
        {
            RecentProjectModel model = parameter as RecentProjectModel;
            if (model == null)
                return;
            // The window closes first, so the project opens over the bare shell.
            Messenger.Default.Send<string>(string.Empty, "Token_Close_ProjectWindow");
            // Messenger matches receivers on the exact message type, so listeners must register
            // for Tuple<string, bool> under this token; the flag sent here is always false.
            Messenger.Default.Send<Tuple<string, bool>>(Tuple.Create(model.SavePath, false), MessageTokenType.OpenProject);
        }
    }
}
