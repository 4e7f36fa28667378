/*
 * Opens timeline editing views in response to messages. The constructor subscribes a handler to
 * each MessengerHelper token. Each handler either builds the matching editor view and view model
 * and loads it through the navigation service, or closes the edit region. Initialize loads the
 * timeline view itself. The navigation service passed to the constructor is the only state the
 * handlers share. Because the handlers are registered at construction, messages that arrive before
 * Initialize can already open views.
 */
using WelteTra.AppStart;
using SelneTro.Infrastructure.Entities;
using SelneTro.Infrastructure.Interfaces;
using SelneTro.Models.JsonModels;
using WelteTra.DialogViews;
using SelneTro.Models.Model.EnumType;
using SelneTro.StoryTimeline.TimeLine;
using System;
using SelneTro.Bll.Services;
using SelneTro.Models.Interfaces;
using WelteTra.Modules.StoryModule.View;
using SelneTro.Common.Base;
using SelneTro.Common;
using SelneTro.StoryTimeline.Extensions;
using SelneTro.Common.Log4Net;
using WelteTra.Modules.PropertyEffectModule;
using WelteTra.Modules.TransitionSetModule;
using WelteTra.Modules.MusicSetingModule;

namespace WelteTra.Modules.StoryModule
{
    public class TimeLineModule : IModule
    {
        readonly INavigationService m_navService;
        [SelneTro.Infrastructure.Attributes.SetupAttribute]
        public TimeLineModule(INavigationService nav)
        {
            this.m_navService = nav; 
            SelneTro.StoryTimeline.MessengerHelper.Register<bool>(this, TimeLineTokenType.CliceEdit,CloseEdit);

            SelneTro.StoryTimeline.MessengerHelper.Register<Tuple<OptManager, AddClipContent, string, string>>(this,TimeLineTokenType.TextEdit, TextEdit);

            SelneTro.StoryTimeline.MessengerHelper.Register<Tuple<AddTransitionContent, OptManager>>(this, TimeLineTokenType.TransitionEdit, TransitionEdit);

            SelneTro.StoryTimeline.MessengerHelper.Register<bool>(this, TimeLineTokenType.EffectEdit, EffectEdit);

            SelneTro.StoryTimeline.MessengerHelper.Register<AddClipContent>(this, TimeLineTokenType.MediaEdit, MediaEdit);

            SelneTro.StoryTimeline.MessengerHelper.Register<AudioClipContent>(this, TimeLineTokenType.AudioEdit, AudioEdit);

            SelneTro.StoryTimeline.MessengerHelper.Register<DialogOptions>(this, TimeLineTokenType.ShowDialog, ShowDialog);

            // The LoadWindow message carries work to run; WaitWindow runs it on a background
            // worker behind a modal wait dialog, so this handler blocks until that dialog closes.
            SelneTro.StoryTimeline.MessengerHelper.Register<Action>(this, TimeLineTokenType.LoadWindow, (action) => {
                WaitWindow.ShowWait(action);
            });
        }

        void CloseEdit(bool isClose)
        {
            // Only a true message leaves edit state and closes the edit region; a false message
            // changes nothing.
            if(isClose)
            {
                SystemState.IsEditState = false;
                m_navService.CloseView(SelneTro.Infrastructure.Enums.RegionNames.EditRegion);
            }
        }

        void ShowDialog(DialogOptions options)
        {
            SingletonBase<DialogService>.Instance.ShowMessageDialog(options);
        }

        void MediaEdit(AddClipContent content)
        {
            var edit = new PropertyEffectEditView();
            // The play manager is resolved from the app context each time a media edit opens, and
            // it is set on the view model before the view is loaded.
            var panelVM = new PropertyVM(content);
            panelVM.PlayManager = AppContextManager.Instance.Resolve<IPlay>();
            edit.DataContext = panelVM;

            m_navService?.LoadModuleView(edit);
        }

        /// <summary>
        /// 文字编辑返回处理
        /// </summary>
        void TextEdit(Tuple<OptManager, AddClipContent, string, string> tuple)
        {
            // Exceptions from building the text editor are logged with their stack trace and
            // swallowed, so a failed open does not reach the message sender.
            try
            {
                ShowTextEdit(tuple.Item1, tuple.Item2, tuple.Item3);

            }
            catch (Exception ex)
            {
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.Error, ex.StackTrace, ex);
            }
        }
        /// <summary>
        /// 显示文本编辑
        /// </summary>
        void ShowTextEdit(OptManager optmanager, AddClipContent addClipConten, string filterId)
        {
            SingletonBase<SolreVioLoger>.Instance.Log(LogType.Info, ">>>>>>>Open Text Edit>>>>>>>>", null);
            var edit = new WelteTra.Components.FontEditVM(optmanager, addClipConten, filterId);
            var fontEdit = new WelteTra.Components.FontEditView(edit);
            m_navService?.LoadModuleView(fontEdit);
        }

        void TransitionEdit(Tuple<AddTransitionContent, OptManager> tuple)
        {           
            // The tuple order is swapped here: TransitionSetView takes the OptManager first and
            // the transition content second.
            var edit = new TransitionSetView(tuple.Item2, tuple.Item1);
            m_navService.LoadModuleView(edit);
        }

        void AudioEdit(AudioClipContent audioContent)
        {
            var edit = new MusicSetingView(audioContent);
            m_navService.LoadModuleView(edit);
        }

        void EffectEdit(bool isEdit)
        {

        }

        public int SortIndex { get { return 1000; } }
        /// <summary>
        /// Creates a fresh TimeLineView, whose constructor builds its own TimeLineVM, and loads it
        /// through the navigation service.
        /// </summary>
        public void Initialize()
        {
            TimeLineView timeline = new TimeLineView();
            m_navService.LoadModuleView(timeline);
            Console.WriteLine(">> TimeLineModule Initialize Complete.");
        }
    }
}
