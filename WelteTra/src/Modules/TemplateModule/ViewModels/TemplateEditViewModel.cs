/*
 * Holds bindable editing state for a template: the project model, stages with their clips,
 * imported videos, the play bar view model and an AddMultClipContent instance.
 */
using SelneTro.Common.Base;
using SelneTro.Models.Interfaces;
using SelneTro.Models.JsonModels;
using SelneTro.Models.Model;
using SelneTro.Models.Model.EnumType;
using SelneTro.Models.Model.ProjectManagementModel;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Windows;

namespace WelteTra.Modules.TemplateModule.ViewModels
{
    public class  TemplateEditViewModel : ViewModelBase
    {
        private IPlayInfo _playInfoVM;

        public ProjectManagementModel ProjectModel { get; set; }
        
        public string NullFile { get; set; }

        /// <summary>
        /// Replacing Stages raises no change notification, unlike PlayInfoVM; adds and removes on
        /// the current collection are still reported by ObservableCollection.
        /// </summary>
        public ObservableCollection<StageViewModel> Stages
        {
            get => _stages;
            set
            {
                _stages = value;
            }
        }
        private ObservableCollection<StageViewModel> _stages = new ObservableCollection<StageViewModel>();

        public TrackVideos ImportVideos { get; set; }

        /// <summary>
        /// 底部播放进度对象
        /// </summary>
        public IPlayInfo PlayInfoVM
        {
            get => _playInfoVM;
            set
            {
                _playInfoVM = value;
                OnPropertyChanged(() => PlayInfoVM);
            }
        }
        public AddMultClipContent AddMultContent { get; set; }

        /// <summary>
        /// Only ImportVideos is created here; ProjectModel, PlayInfoVM, AddMultContent and NullFile
        /// stay null until assigned, while Stages starts as an empty collection.
        /// </summary>
        public TemplateEditViewModel()
        {
            ImportVideos = new TrackVideos();
        }
    }
}
