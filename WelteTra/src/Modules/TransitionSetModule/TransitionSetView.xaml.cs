/*
 * Edit panel for one transition between two clips, where the user picks a mode (prefix, overlap or
 * postfix) and a duration from a fixed list. Each change is sent through the messenger with the
 * EditTransition token, along with UpdateTransitionParam as a callback. On success the callback
 * rebuilds the transition from clips A and B, replaces it in the operation log, queues a combined
 * delete-and-add command and announces the old and new contents. On failure it restores the last
 * applied values. m_setting is a copy of the edited content that drives the controls, while
 * _dataContext holds the last applied content.
 */
#pragma warning disable 1591

namespace WelteTra.Modules.TransitionSetModule
{
    using System;
    using System.CodeDom.Compiler;
    using System.Globalization;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Animation;
    using SelneTro.Bll.Services;
    using SelneTro.Infrastructure.Interfaces;
    using SelneTro.Models.JsonModels;
    using SelneTro.Models.Model.EnumType;
    using SelneTro.StoryTimeline.Extensions;
    using GalaSoft.MvvmLight.Messaging;
    using SelneTro.Infrastructure.Enums;
    using WelteTra.AppStart;
    using SelneTro.Common.Base;
    using SelneTro.StoryTimeline.Unitity;
    using SelneTro.StoryTimeline.Manage;

    /// <summary>
    /// TransitionSetView.xaml 的交互逻辑
    /// </summary>
    /// <remarks>ORIGINAL_FILE_PATH: Modules/TransitionSetModule/TransitionSetView.xaml </remarks>
    public partial class TransitionSetView : UserControl, IView
    {
        public static event EventHandler TransitionNoteHandler;
        private SynchronizationContext m_sync;
        private AddTransitionContent _dataContext;
        private OptManager tran_optManager = null;
        /// <summary>
        /// Duration taken from the combo box and used by OnSettingChanged when it rebuilds the
        /// transition; it stays at 1.0 until a selection is made.
        /// </summary>
        private double t_settingTime = 1.0f;
        private AddTransitionContent m_setting;
        /// <summary>
        /// These strings must match what RefreshDuration produces, or selecting the current
        /// duration finds no item: 0.25 is formatted with "0.00" as "0.25", and 1.5 with "0.0" as
        /// "1.5".
        /// </summary>
        private string[] durationList = new string[] { "0.25", "0.5", "1.0", "1.5", "2.0" };

        /// <summary>
        /// Leaves m_setting and tran_optManager null, so Loaded only fills the duration list.
        /// </summary>
        public TransitionSetView()
        {
            this.InitializeComponent();
            Loaded += TransitionSetView_Loaded;
        }

        public TransitionSetView(OptManager _Operator,AddTransitionContent dataContent)
        {
            this.InitializeComponent();

            Loaded += TransitionSetView_Loaded;

            m_sync = SynchronizationContext.Current;
            tran_optManager = _Operator;
            InitParam(dataContent);

            // The incoming content is not stored. Setting SelectedItem raises SelectionChanged,
            // which sends an edit only if the duration differs from m_setting's. Then the
            // TransitionMode setter writes the new mode straight into m_setting, without sending
            // an edit.
            Messenger.Default.Register<AddTransitionContent>(this, TimeLineTokenType.AddTransition, content =>
            {
                if (content.Duration == 0.25)
                    tran_timeSpan_cbBEdit.SelectedItem = content.Duration.ToString("0.00", CultureInfo.InvariantCulture);
                else
                    tran_timeSpan_cbBEdit.SelectedItem = content.Duration.ToString("0.0", CultureInfo.InvariantCulture);
                this.TransitionMode = content.TransitionType;
                RefreshTransitionMode();
            });
        }

        /// <summary>
        /// Editing works on a copy, so the controls change m_setting and not the caller's object.
        /// The caller's object becomes _dataContext, which is used to roll back a failed edit and
        /// to find the log entry to replace.
        /// </summary>
        private void InitParam(AddTransitionContent dataContent)
        {
            var contentInfo = new AddTransitionContent()
            {
                ID = dataContent.ID,
                BeginTime = dataContent.BeginTime,
                ClipAID = dataContent.ClipAID,
                ClipBID = dataContent.ClipBID,
                Duration = dataContent.Duration,
                EndTime = dataContent.EndTime,
                In = dataContent.In,
                TransitionType = dataContent.TransitionType,
                Property = dataContent.Property,
                TrackType = dataContent.TrackType,
                TrackID_A = dataContent.TrackID_A,
                TrackID_B = dataContent.TrackID_B,
                Title = dataContent.Title,
                RawModel = dataContent.RawModel,
                Index_A = dataContent.Index_A,
                Index_B = dataContent.Index_B,
            };
            UpdateDataContext(contentInfo);
            _dataContext = dataContent;
        }

        /// <summary>
        /// Gets or sets the TransitionType
        /// </summary>
        public TransitionType TransitionMode
        {
            get
            {
                // Without a setting, Prefix is reported.
                if (m_setting == null)
                {
                    return TransitionType.Prefix;
                }

                return m_setting.TransitionType;
            }
            set
            {
                // Writes to the mode are ignored when there is no setting or the value is
                // unchanged. A write only updates m_setting; it neither refreshes the controls nor
                // sends an edit.
                if (m_setting == null)
                {
                    return;
                }
                if (value == m_setting.TransitionType)
                {
                    return;
                }
                m_setting.TransitionType = value;
            }
        }

        /// <summary>
        /// Looks up clips A and B by ID in the log's video list (FirstOrDefault gives null if one
        /// is missing). It then builds new content from the current mode, raw model and
        /// t_settingTime, keeping the same transition ID.
        /// </summary>
        private void OnSettingChanged()
        {
            AddClipContent contentA = tran_optManager.OptData.Logs._videos.FirstOrDefault(t => t.ID == m_setting.ClipAID);
            AddClipContent contentB = tran_optManager.OptData.Logs._videos.FirstOrDefault(t => t.ID == m_setting.ClipBID);

            TransitionUpdate tranType = new TransitionUpdate();
            // The delete command is built from m_setting before its In, Out, indices and property
            // are overwritten below.
            var deleteCmd = tranType.GetDeleteCommand(m_setting);
            var addTranContent = TransitionUtil.CreateTransitionContent(contentA, contentB, TransitionMode, m_setting.RawModel, t_settingTime, tran_optManager.OptData);
            addTranContent.ID = m_setting.ID;
            var addCmd = tranType.GetAddCommand(addTranContent);

            // Every log entry with the last applied ID is removed before the new one is added, so
            // repeated edits leave one entry per transition.
            tran_optManager.OptData.Logs._transitions.RemoveAll(t => t.ID == _dataContext.ID);
            tran_optManager.OptData.Logs._transitions.Add(addTranContent);

            // Delete and add go into one CommandModel, so they are queued as a single command.
            var cmd = new CommandModel();
            cmd.Add(deleteCmd.JsonContentList);
            cmd.Add(addCmd.JsonContentList);

            SingletonBase<CommandFactory>.Instance.AddCommand(cmd);

            // Copies the rebuilt values back into m_setting, so the object the controls read
            // matches the log.
            m_setting.ID = addTranContent.ID;
            m_setting.In = addTranContent.In;
            m_setting.Out = addTranContent.Out;
            m_setting.Index_A = addTranContent.Index_A;
            m_setting.Index_B = addTranContent.Index_B;
            m_setting.Property = addTranContent.Property;
            m_setting.TransitionType = addTranContent.TransitionType;

            SetState();

            // Sends the old and new contents together, so listeners can replace references to the
            // old one. _dataContext then becomes the new content, which later removals and
            // rollbacks use.
            Messenger.Default.Send<Tuple<AddTransitionContent, AddTransitionContent>>(
                Tuple.Create(_dataContext, addTranContent),
               MessageTokenType.UpdateTransitionDependency);

            _dataContext = addTranContent;
        }

        private void SetState()
        {
            // Reset is enabled only when the setting differs from what Reset restores, 1.0 seconds
            // with Overlap: 0.5 with Overlap enables it, and 1.0 with Overlap disables it.
            bool isModified = m_setting.Duration != 1.0 || m_setting.TransitionType != TransitionType.Overlap;

            BtnOK.IsEnabled = true;
            BtnReset.IsEnabled = isModified;
        }

        /// <summary>
        /// Ignores anything that is not an AddTransitionContent. Otherwise it adopts the object by
        /// reference as m_setting and refreshes both controls and the button states.
        /// </summary>
        public void UpdateDataContext(object dataContext)
        {
            AddTransitionContent dt = dataContext as AddTransitionContent;
            if (dt == null)
            {
                return;
            }
            m_setting = dt;
            RefreshDuration();
            RefreshTransitionMode();
            SetState();
        }

        /// <summary>
        /// Refills the list on every Loaded, so items are not duplicated when the view is shown
        /// again; the duration is selected again once the items exist.
        /// </summary>
        private void TransitionSetView_Loaded(object sender, RoutedEventArgs e)
        {
            this.tran_timeSpan_cbBEdit.Items.Clear();
            foreach (string item in durationList)
            {
                this.tran_timeSpan_cbBEdit.Items.Add(item);
            }
            if (m_setting != null)
                RefreshDuration();
        }

        #region IView
        public string ModuleName
        {
            get { return "TransitionSetModule"; }
        }

        public string RegionName
        {
            get
            {
                return RegionNames.EditRegion;
            }
        }

        public void Activate()
        {
        }
        #endregion

        private void BtnReset_Click(object sender, RoutedEventArgs e)
        {
            this.Reset();
        }

        /// <summary>
        /// The overlap handler sets the mode and sends one edit request. Selecting "1.0" then
        /// raises SelectionChanged, which sends a second request only if the duration was not
        /// already 1.0.
        /// </summary>
        private void Reset()
        {
            // Null arguments are passed because the handler reads neither sender nor e.
            this.tran_overlap_labelControl_Click(null, null);
            this.tran_timeSpan_cbBEdit.SelectedItem = "1.0";
            this.BtnReset.IsEnabled = false;
        }

        /// <summary>
        /// Puts all three modes into their unselected look (the "Pre" control hidden, the plain one
        /// visible); each caller then flips one pair to mark the chosen mode.
        /// </summary>
        private void tranLablVisible()
        {
            tran_overlap_labelControlPre.Visibility = Visibility.Hidden;
            tran_overlap_labelControl.Visibility = Visibility.Visible;
            tran_prefix_labelControlPre.Visibility = Visibility.Hidden;
            tran_prefix_labelControl.Visibility = Visibility.Visible;
            tran_postfix_labelControlPre.Visibility = Visibility.Hidden;
            tran_postfix_labelControl.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Only leaves edit state and closes the view in EditRegion; edits were already applied
        /// through the messenger as they were made.
        /// </summary>
        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            SelneTro.Common.SystemState.IsEditState = false;
            SingletonBase<AppContextManager>.Instance.NavService.CloseView(RegionName);
        }

        private void tran_overlap_labelControl_Click(object sender, RoutedEventArgs e)
        {
            // The mode is set before ApplyTransitionParam, so the request carries it. A request is
            // sent even if the mode was already Overlap.
            TransitionMode = TransitionType.Overlap;
            tranLablVisible();
            this.tran_overlap_labelControlPre.Visibility = Visibility.Visible;
            this.tran_overlap_labelControl.Visibility = Visibility.Hidden;
            this.ApplyTransitionParam();
        }

        private void tran_prefix_labelControl_Click(object sender, RoutedEventArgs e)
        {
            TransitionMode = TransitionType.Prefix;
            tranLablVisible();
            this.tran_prefix_labelControlPre.Visibility = Visibility.Visible;
            this.tran_prefix_labelControl.Visibility = Visibility.Hidden;
            this.ApplyTransitionParam();
        }

        private void tran_postfix_labelControl_Click(object sender, RoutedEventArgs e)
        {
            TransitionMode = TransitionType.Postfix;
            tranLablVisible();
            this.tran_postfix_labelControlPre.Visibility = Visibility.Visible;
            this.tran_postfix_labelControl.Visibility = Visibility.Hidden;
            this.ApplyTransitionParam();
        }

        /// <summary>
        /// Only switches the postfix pair to its selected look; the mode is not changed and no edit
        /// is sent.
        /// </summary>
        private void BtnRetrun_Click(object sender, RoutedEventArgs e)
        {
            this.tran_postfix_labelControlPre.Visibility = Visibility.Visible;
            this.tran_postfix_labelControl.Visibility = Visibility.Hidden;
        }

        private void tran_timeSpan_cbBEdit_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (tran_timeSpan_cbBEdit.SelectedItem == null)
            {
                return;
            }
            // The invariant culture parses the "." in the items whatever the UI culture is.
            // t_settingTime is updated even when the duration is unchanged.
            t_settingTime = Double.Parse(tran_timeSpan_cbBEdit.SelectedItem.ToString(), CultureInfo.InvariantCulture);
            // Selecting the duration already held (for example from RefreshDuration) sends
            // nothing. Picking "0.5" while the duration is 1.0 sets Duration to 0.5 and sends an
            // edit request.
            if (m_setting.Duration != t_settingTime)
            {
                m_setting.Duration = t_settingTime;
                ApplyTransitionParam();
            }
        }

        private void RefreshTransitionMode()
        {
            tranLablVisible();

            // A mode other than these three leaves all controls in their unselected look.
            switch (this.TransitionMode)
            {
                case TransitionType.Prefix:
                    this.tran_prefix_labelControlPre.Visibility = Visibility.Visible;
                    this.tran_prefix_labelControl.Visibility = Visibility.Hidden;
                    break;
                case TransitionType.Overlap:
                    this.tran_overlap_labelControlPre.Visibility = Visibility.Visible;
                    this.tran_overlap_labelControl.Visibility = Visibility.Hidden;
                    break;
                case TransitionType.Postfix:
                    this.tran_postfix_labelControlPre.Visibility = Visibility.Visible;
                    this.tran_postfix_labelControl.Visibility = Visibility.Hidden;
                    break;
            }
        }

        private void ApplyTransitionParam()
        {
            // m_setting itself, not a copy, is sent with the callback, and the handler of
            // EditTransition reports back through UpdateTransitionParam.
            Messenger.Default.Send<Tuple<AddTransitionContent, Action<bool, TransitionType, double>>>(Tuple.Create(m_setting, new Action<bool, TransitionType, double>(UpdateTransitionParam)), MessageTokenType.EditTransition);
        }

        private void RefreshDuration()
        {
            // 0.25 needs two decimals to match its list item; with "0.0" it would not give "0.25".
            if (m_setting.Duration == 0.25)
                this.tran_timeSpan_cbBEdit.SelectedItem = m_setting.Duration.ToString("0.00", CultureInfo.InvariantCulture);
            else
                this.tran_timeSpan_cbBEdit.SelectedItem = m_setting.Duration.ToString("0.0", CultureInfo.InvariantCulture);
        }

        private void UpdateTransitionParam(bool success, TransitionType tranType, double duration)
        {
            if (success)
            {
                // The duration is written before RefreshDuration, so the SelectionChanged it
                // raises finds the value equal and does not send another edit.
                this.m_setting.Duration = duration;
                this.m_setting.TransitionType = tranType;
                this.TransitionMode = tranType;

                RefreshDuration();
                RefreshTransitionMode();
                OnSettingChanged();
            }
            else
            {
                // On failure, mode and duration revert to the last applied content and the
                // controls are redrawn; nothing is rebuilt and no command is queued.
                this.m_setting.Duration = this._dataContext.Duration;
                this.m_setting.TransitionType = this._dataContext.TransitionType;
                this.TransitionMode = this._dataContext.TransitionType;

                RefreshDuration();
                RefreshTransitionMode();
            }
        }

    }
}

#pragma warning restore 1591
