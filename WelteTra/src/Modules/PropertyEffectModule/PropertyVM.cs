/*
 * Holds one clip's contrast, saturation, brightness, LUT, flip and rotation settings for an edit
 * view and turns each change into JSON filter commands sent through SelneTroClient. Every value
 * lives in the clip's AttributeInfo, so the properties read and write through it, and an instance
 * built without a clip cannot use them. Slider setters only store values and record undo steps;
 * DoBsc later maps the three sliders onto one basic filter. Flips and rotations change a shared
 * point-list state, match it to one operation, and replace the clip's rotate and flip filters in a
 * single batched command. Undo runs popped commands with RecordStep off, and OK and Reset both
 * clear the undo and redo stacks.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using System.IO;
using SelneTro.Common;
using SelneTro.Common.Base;
using SelneTro.Models;
using SelneTro.Models.Base;
using SelneTro.Infrastructure.Enums;
using SelneTro.Models.Ext;
using SelneTro.Models.JsonModels;
using SelneTro.Models.Interfaces;
using SelneTro.Models.PropertyEffects;
using SelneTro.Models.Model;
using SelneTro.Common.Log4Net;
using WelteTra.Modules.PropertyEffectModule.Service;
using WelteTra.Modules.PropertyEffectModule.Models;
using WelteTra.AppStart;
using SelneTro.Models.Model.EnumType;

using SelneTro.Bll.Services;
using SelneTro.Bll.CoreServices;
using SelneTro.Bll.Factoty;
namespace WelteTra.Modules.PropertyEffectModule
{
    /// <summary>
    /// Each instance edits one AddClipContent, bound by the public constructor; the getters for the
    /// sliders, the LUT and the flips all dereference it.
    /// </summary>
    [Serializable]
    public class PropertyVM : ViewModelBase
    {
        /// <summary>
        /// Optional; when it is set and playing, SendCmd pauses it before each command goes out.
        /// </summary>
        public IPlay PlayManager { get; set; }
        public ICommand CmdFlipH { get; set; }
        public ICommand CmdFlipV { get; set; }
        public ICommand CmdClockWise { get; set; }
        public ICommand CmdUnClockWise { get; set; }
        public ICommand CmdDelLUT { get; set; }


        public ICommand CmdUndo { get; set; }
        public ICommand CmdReset { get; set; }


        public ICommand CmdOK { get; set; }
        /// <summary>
        /// True only while ResetExcute runs; the basic-filter queue handler checks it and drops
        /// queued work instead of rebuilding the filter.
        /// </summary>
        private bool m_isResetDoing = false;
        /// <summary>
        /// Stored on the clip as is, in slider units between SliderMin and SliderMax; no filter
        /// command is sent here, because DoBsc maps and sends the value. The change event fires
        /// even for an unchanged value, while RecordSlider records only real changes.
        /// </summary>
        public float CVal
        {
            get
            {
                return m_clipContent.AttributeInfo.Contrast;
            }
            set
            {
                RecordSlider(value, m_clipContent.AttributeInfo.Contrast, "CVal");
                m_clipContent.AttributeInfo.Contrast = value;
                OnPropertyChanged(() => CVal);
            }
        }
        /// <summary>
        /// Same pattern as CVal; DoBscCore maps saturation in two halves around zero.
        /// </summary>
        public float SVal
        {
            get
            {
                return m_clipContent.AttributeInfo.Saturation;
            }
            set
            {
                RecordSlider(value, m_clipContent.AttributeInfo.Saturation, "SVal");
                m_clipContent.AttributeInfo.Saturation = value;
                OnPropertyChanged(() => SVal);
            }
        }
        /// <summary>
        /// Same pattern as CVal; brightness is always mapped, and a value of 0 comes out of Fx as
        /// exactly 0.
        /// </summary>
        public float BVal
        {
            get
            {
                return m_clipContent.AttributeInfo.Brightness;
            }
            set
            {
                RecordSlider(value, m_clipContent.AttributeInfo.Brightness, "BVal");
                m_clipContent.AttributeInfo.Brightness = value;
                OnPropertyChanged(() => BVal);
            }
        }


        
        /// <summary>
        /// Entries in the LUT list: None first, then cached LUT names, then the clip's own LUT
        /// names; only the cached names have an entry in LUTSDic.
        /// </summary>
        public ObservableCollection<Object> LUTS { set; get; }
        /// <summary>
        /// Maps a LUT name to its file path; AddLut fills it and the SelectedLUT setter looks names
        /// up here.
        /// </summary>
        public Dictionary<string,string> LUTSDic { get; private set; }

        public string SelectedLUT
        {
            get
            {
               
                return m_clipContent.AttributeInfo.LUT3D;
            }
            set
            {
                // LoadLUT is not a LUT name; selecting it leaves the clip's LUT and the undo stack
                // untouched.
                if(value == LoadLUT)
                {
                    return;
                }
                // Re-selecting the current LUT is ignored, which also makes the constructor's
                // SelectedLUT assignment return here without sending a filter.
                if(m_clipContent.AttributeInfo.LUT3D == value)
                {
                    return;
                }
                var key = value;
                var filepath = "";
                // "None" has no file, so the path stays empty and AddLutAdapter only removes the
                // current LUT filter. A name without a file returns before anything is stored, so
                // the clip keeps its LUT.
                if (key != None)
                {
                    if (!LUTSDic.TryGetValue(key, out filepath)) return;
                }
                //重复设置同一effect;
                if (RecordStep) RedoUndoManager.UndoStack.Push(new ComboboxIndexChangedCommand(this, value, m_clipContent.AttributeInfo.LUT3D));
                // The undo entry above captured the old name first; AddLutAdapter then replaces
                // the clip's LUT filter to match.
                m_clipContent.AttributeInfo.LUT3D = value;
                OnPropertyChanged(() => SelectedLUT);
                
                AddLutAdapter(filepath, key);
                Console.WriteLine("Setting effect：" + value);
            }
        }


        private double _sliderMin;

        /// <summary>
        /// SliderMin and SliderMax form the slider input range, -100 to 100 from the constructor;
        /// DoBscCore divides by their difference, so they must not be equal.
        /// </summary>
        public double SliderMin
        {
            get { return _sliderMin; }
            set
            {
                if (value == _sliderMin) return;
                _sliderMin = value;
                OnPropertyChanged(() => SliderMin);
            }
        }

        private double _sliderMax;

        public double SliderMax
        {
            get { return _sliderMax; }
            set
            {
                if (value == _sliderMax) return;
                _sliderMax = value;
                OnPropertyChanged(() => SliderMax);
            }
        }

        /// <summary>
        /// LoadLUT is never applied; None means the clip has no LUT filter.
        /// </summary>
        public const string LoadLUT = "Load New LUT...";
        public const string None = "None";
        /// <summary>
        /// Filter ID templates; the public constructor replaces {0} with the clip ID once, so each
        /// clip's filters keep stable IDs that later delete actions can target.
        /// </summary>
        private string m_rotateID = "{0}_r1";

        private string m_vID = "{0}_v0";
        private string m_hID = "{0}_h3";


        private string m_bscID = "{0}_b2";


        /// <summary>
        /// Titles given to the flip filters when they are added.
        /// </summary>
        private readonly string m_hFlipName = "hflip";
        private readonly string m_vFlipName = "vflip";
        /// <summary>
        /// Scale factors last written by GetAddRotateFilterAction; both always receive the same
        /// value.
        /// </summary>
        private float m_rotateRatioX = (1);
        private float m_rotateRatioY = (1);
        /// <summary>
        /// Shared property dictionary for the basic filter: GetAddBscFilterAction and the update
        /// branch of GetDoBasicStr both clear it, refill it and assign it to FilterBsc.Property, so
        /// that filter always points at this one instance.
        /// </summary>
        private Dictionary<object, object> m_basicDic = new Dictionary<object, object>();
        /// <summary>
        /// Runs DoBscCore, or empties itself while a reset is in progress; DoBsc clears it and
        /// invokes the handler directly.
        /// </summary>
        EventQueue m_doBasicEventQueue;

        /// <summary>
        /// Model behind the LUT filter last added; set when a file is applied and nulled when the
        /// old filter is deleted.
        /// </summary>
        SelneTro.Models.PropertyEffects.Lut3dModel m_lut3dModel;

        /// <summary>
        /// Output ranges for Fx: contrast maps to 0.8..1.2 and brightness to -0.3..0.3; the
        /// saturation pair, 0..3, is read only by UndoBscCore.
        /// </summary>
        double _cValRightPartMin;
        double _cValLiftPartMin;
        double _sValRightPartMin;
        double _sValLiftPartMin;
        double _bValLiftPartMin;
        double _bValRightPartMin;

        /// <summary>
        /// Operation matched from the current rotate/flip state; GetRotateFlipJsonCmd builds
        /// filters from it and returns an empty string while it is null.
        /// </summary>
        private OperationCmd m_optCmd;
        /// <summary>
        /// The clip being edited; every property here reads and writes its AttributeInfo.
        /// </summary>
        private AddClipContent m_clipContent;
        // SelneTro.Bll's RotateFlipStateManager has instance methods; the calls below go to this one.
        private readonly RotateFlipStateManager RotateFlipStateManager = new RotateFlipStateManager();

        /// <summary>
        /// Sets defaults without binding a clip, so members that read m_clipContent must not be
        /// used until the public constructor has assigned it.
        /// </summary>
        protected PropertyVM()
        {
            RecordStep = true;
            SliderMin = -100;
            SliderMax = 100;
            _cValLiftPartMin = 0.8;
            _cValRightPartMin = 1.2;
            _sValLiftPartMin = 0;
            _sValRightPartMin = 3;
            _bValLiftPartMin = -0.3;
            _bValRightPartMin = 0.3;
            LUTSDic = new Dictionary<string, string>();
            LUTS = new ObservableCollection<object>();
            InitCmd();

            // The handler ignores its arguments; DoBsc passes nulls.
            m_doBasicEventQueue = new EventQueue((s,e) => {
                if (m_isResetDoing)
                {
                    m_doBasicEventQueue.Clear();
                }
                else
                    DoBscCore();
            }, 20);
        }

        /// <summary>
        /// Works like DoBscCore, but saturation is mapped over the whole slider range onto 0..3:
        /// SVal 50 gives (50+100)/200 = 0.75, times 3 = 2.25, and SVal 0 stays at 1.
        /// </summary>
        private void UndoBscCore()
        {
            var totalDistance = SliderMax - SliderMin;
            double cValue = 1;
            double sValue = 1;
            double bValue = 0;
            if (CVal != 0)
            {
                cValue = Fx(_cValLiftPartMin, _cValRightPartMin, (CVal - SliderMin) / totalDistance);
            }
            if (SVal != 0)
            {
                sValue = Fx(_sValLiftPartMin, _sValRightPartMin, (SVal - SliderMin) / totalDistance);
            }

            bValue = Fx(_bValLiftPartMin, _bValRightPartMin, (BVal - SliderMin) / totalDistance);


            string actionCmd = GetDoBasicStr(cValue, sValue, bValue);
            if (string.IsNullOrEmpty(actionCmd)) return;
            SendCmd(actionCmd);
        }

        /// <summary>
        /// Fills the LUT list: None first, then each cached name and path from CubeLUTFilesService
        /// through AddLut.
        /// </summary>
        private void InitDefault()
        {
            LUTS.Add(None);
            var z = CubeLUTFilesService.GetCache();
            foreach (var item in z)
            {
                AddLut(item);
            }
        }

        /// <summary>
        /// InitDefault can run before the clip is bound because AddLut touches only the two lists.
        /// The ID templates are formatted next, then a clip without attributes gets neutral values.
        /// </summary>
        public PropertyVM(AddClipContent clipContent):this()
        {
            InitDefault();
            m_clipContent = clipContent;
            m_hID = string.Format(m_hID, m_clipContent.ID);
            m_vID = string.Format(m_vID, m_clipContent.ID);
            m_rotateID = string.Format(m_rotateID, m_clipContent.ID);
            m_bscID = string.Format(m_bscID, m_clipContent.ID);

            // A clip with no attributes starts neutral: sliders at 0, no LUT, and the original
            // rotate/flip state.
            if (m_clipContent.AttributeInfo == null)
            {
                m_clipContent.AttributeInfo = new EffectAttributeModel();
                m_clipContent.AttributeInfo.Contrast = 0;
                m_clipContent.AttributeInfo.Brightness = 0;
                m_clipContent.AttributeInfo.Saturation = 0;
                m_clipContent.AttributeInfo.LUT3D = None;
                m_clipContent.AttributeInfo.CurrentState = RotateFlipStateManager.GetOrgState();
            }
            //初始化原始旋转状态
            m_clipContent.AttributeInfo.OriginalState = RotateFlipStateManager.GetOrgState();

            // OriginalState was refreshed just above on every construction. These assignments give
            // each slider its current value, so RecordSlider records nothing and only change
            // notifications fire; SelectedLUT returns early.
            CVal = m_clipContent.AttributeInfo.Contrast;
            SVal = m_clipContent.AttributeInfo.Saturation;
            BVal = m_clipContent.AttributeInfo.Brightness;
            SelectedLUT = m_clipContent.AttributeInfo.LUT3D;
            
            // Per-clip LUT names are added only to the visible list, not to LUTSDic. Selecting one
            // therefore stores nothing and sends no filter.
            if (m_clipContent.AttributeInfo.LUTS != null && m_clipContent.AttributeInfo.LUTS.Count != 0)
            {
                foreach (var item in m_clipContent.AttributeInfo.LUTS)
                {
                    LUTS.Add(item);
                }
            }
            
        }
        
        /// <summary>
        /// Only Delete LUT, Undo and Reset have can-execute checks; the flips, the rotations and OK
        /// are always enabled.
        /// </summary>
        private void InitCmd()
        {
            CmdFlipH = new CommandBase(FlipHExcute);
            CmdFlipV = new CommandBase(FlipVExcute);
            CmdClockWise = new CommandBase(ClockWiseExcute);
            CmdUnClockWise = new CommandBase(UnClockWiseExcute);

            CmdDelLUT = new CommandBase(DelLUTExcute, DelLUTCanExcute);
            CmdUndo = new CommandBase(UndoExcute, UndoCanExcute);
            CmdReset = new CommandBase(ResetExcute, ResetCanExcute);
            CmdOK = new CommandBase(OKExcute);
        }

        /// <summary>
        /// Builds one batched command: delete the clip's current LUT filter if there is one, then
        /// add a new one unless the name is None. Example: switching from LUT A to LUT B sends
        /// DELETE_FILTER for A's filter followed by ADD_FILTER with B's path; switching to None
        /// with no filter present yields no actions.
        /// </summary>
        private void AddLutAdapter(string filePath,string fileName)
        {
            if (m_clipContent == null) return;
            
            List<IAction> actions = new List<IAction>();
            // The delete reads the ID, index and track from the stored filter content before that
            // reference is cleared.
            if (m_clipContent.AttributeInfo.LutFilter != null)
            {
                var delLutFilter = new DeleteFilterContent() { FilterID = m_clipContent.AttributeInfo.LutFilter.ID, Index = m_clipContent.AttributeInfo.LutFilter.Index, TrackID = m_clipContent.AttributeInfo.LutFilter.TrackID };
                var dlutFitlerAction = new JsonActionBase(MovieCommand.DELETE_FILTER , delLutFilter);
                actions.Add(dlutFitlerAction);
                m_lut3dModel = null;
                m_clipContent.AttributeInfo.LutFilter = null;//删除历史
            }

            if (m_clipContent != null && fileName == None && m_clipContent.AttributeInfo.LutFilter != null)
            {//删命令
                var delLutFilter = new DeleteFilterContent() { FilterID = m_clipContent.AttributeInfo.LutFilter.ID, Index = m_clipContent.AttributeInfo.LutFilter.Index, TrackID = m_clipContent.AttributeInfo.LutFilter.TrackID };
                var dlutFitlerAction = new JsonActionBase(MovieCommand.DELETE_FILTER, delLutFilter);
                actions.Add(dlutFitlerAction);
                m_lut3dModel = null;
                m_clipContent.AttributeInfo.LutFilter = null;//删除历史
            }
            

            // The new filter takes the clip's index and track; its properties are the Lut3dModel
            // data members, with AvFile set to the looked-up path.
            if (fileName != None && m_clipContent != null )
            {
                m_lut3dModel = new SelneTro.Models.PropertyEffects.Lut3dModel();

                AddFilterContent lutFitlercontent = new AddFilterContent();
            
                m_lut3dModel.AvFile = filePath;
                var p = m_lut3dModel.ToDictionaryByDataMember();
                var pd = p.ToDictionary<KeyValuePair<string, object>, object, object>(k=>k.Key ,k=>k.Value);
            

                lutFitlercontent.Index = m_clipContent.Index;
                lutFitlercontent.TrackID = m_clipContent.TrackID;
                lutFitlercontent.Property = pd;
                lutFitlercontent.Title = m_lut3dModel.Title;
                var lutFitlerAction = new JsonActionBase(MovieCommand.ADD_FILTER, lutFitlercontent);

                // Stored so the next LUT change or ClearPropertyEffect can delete it.
                m_clipContent.AttributeInfo.LutFilter = lutFitlercontent;
                actions.Add(lutFitlerAction);
            }



            var cmd = SelneTro.Bll.Factoty.CommandBuilder.BuildMultActionCommand(actions);
            // An empty command string means nothing is sent.
            if (string.IsNullOrEmpty(cmd)) return;
            SendCmd(cmd);

        }

        /// <summary>
        /// Deleting is possible whenever a LUT other than None is selected.
        /// </summary>
        private bool DelLUTCanExcute(object obj)
        {
            return SelectedLUT != None;
        }

        private void DelLUTExcute(object obj)
        {
            // Goes through the SelectedLUT setter, so the removal becomes an undo step and deletes
            // the LUT filter.
            SelectedLUT = None;
        }
        /// <summary>
        /// Reset is available when any slider is off zero, a LUT is chosen, or the rotate/flip
        /// state differs from the original one, compared point by point.
        /// </summary>
        private bool JugeCanReset()
        {
            return !(CVal == 0 && SVal == 0 && BVal == 0 && SelectedLUT == None)
                || !Equals(m_clipContent.AttributeInfo.CurrentState,m_clipContent.AttributeInfo.OriginalState);
        }

        /// <summary>
        /// Leaving the view drops all undo and redo history, so edits made here cannot be undone
        /// after OK.
        /// </summary>
        private void OKExcute(object obj)
        {
            SystemState.IsEditState = false;//当前不是编辑状态了
            RedoUndoManager.RedoStack.Clear();
            RedoUndoManager.UndoStack.Clear();
            AppContextManager.Instance.NavService.CloseView(RegionNames.EditRegion);
        }

        private bool ResetCanExcute(object obj)
        {
            return JugeCanReset();
        }
        /// <summary>
        /// Each setter records an undo step when its value changes; ResetExcute discards those
        /// steps at the end.
        /// </summary>
        private void SetDefaultVal()
        {
            CVal = 0;
            SVal = 0;
            BVal = 0;
        }
        /// <summary>
        /// Returns the clip to neutral: zero sliders, no LUT, original rotation and all five
        /// filters deleted. The flag is held for the whole body so that the queued basic-filter
        /// handler does not add a filter again in the meantime.
        /// </summary>
        private void ResetExcute(object obj)
        {
            m_isResetDoing = true;
            
            SetDefaultVal();
            // When a LUT was selected, this already deletes its filter through AddLutAdapter.
            SelectedLUT = None;
            
            //旋转处理
            m_clipContent.AttributeInfo.CurrentState.Clear();
            // Giving both states fresh original lists makes them equal, so later rotations start
            // from the original state.
            m_clipContent.AttributeInfo.OriginalState = RotateFlipStateManager.GetOrgState();
            m_clipContent.AttributeInfo.CurrentState = RotateFlipStateManager.GetOrgState();
            // Deletes the flip, rotate, LUT and basic filters in one command.
            ClearPropertyEffect();
            // Cleared last, because the setters above pushed undo entries.
            RedoUndoManager.RedoStack.Clear();
            RedoUndoManager.UndoStack.Clear();
            m_isResetDoing = false;
        }

        /// <summary>
        /// While false, the setters that record undo (sliders, LUT, flips, angle) skip pushing;
        /// UndoExcute turns it off around Undo.
        /// </summary>
        public bool RecordStep { get; set; }

        /// <summary>
        /// A slider change becomes one undo step (nothing is recorded while undoing or when the
        /// value stays the same).
        /// </summary>
        private void RecordSlider(float newValue, float oldValue, string propertyName)
        {
            if (RecordStep && newValue != oldValue)
                RedoUndoManager.UndoStack.Push(new SliderValueChangedCommand(this, newValue, oldValue, propertyName));
        }
        
        /// <summary>
        /// Recording is off while the command undoes itself, so any setter it goes through pushes
        /// no new undo step; the command then moves to the redo stack.
        /// </summary>
        private void UndoExcute(object obj)
        {

            if (RedoUndoManager.UndoStack.Count == 0) return;
            
            RecordStep = false;
            var cmd = RedoUndoManager.UndoStack.Pop();
            cmd.Undo();
            RedoUndoManager.RedoStack.Push(cmd);
            
            RecordStep = true;
        }
        private bool UndoCanExcute(object obj)
        {
            return RedoUndoManager.UndoStack.Count != 0;
        }
        
        /// <summary>
        /// UnClockWise and ClockWise set Angle to 90 and 270. Angle has no equality check, so each
        /// click rotates again even when the value repeats.
        /// </summary>
        private void UnClockWiseExcute(object obj)
        {
            Angle = 90;
        }

        private void ClockWiseExcute(object obj)
        {
            Angle = 270;
        }

        /// <summary>
        /// The guard is needed because the FlipV getter dereferences the clip.
        /// </summary>
        private void FlipVExcute(object obj)
        {
            if (m_clipContent == null) return;
            FlipV = !FlipV;
        }
        /// <summary>
        /// Each change records an undo step, adds or removes the vertical flip in CurrentState, and
        /// then sends the full rotate and flip filter set again through GetRotateFlipJsonCmd.
        /// </summary>
        public bool FlipV
        {
            get
            {
                return m_clipContent.AttributeInfo.FlipV;
            }
            set
            {
                if (RecordStep) RedoUndoManager.UndoStack.Push(new FlipChangedCommand(this, value, m_clipContent.AttributeInfo.FlipV, "FlipV"));
                m_clipContent.AttributeInfo.FlipV = value;
                DoFlip(new KeyValuePair<string, string>("avfilter.vflip", m_clipContent.AttributeInfo.FlipV ? "1" : "0"), m_vID, m_vFlipName);
                string rotateFlipJsonCmd = GetRotateFlipJsonCmd();
                SendCmd(rotateFlipJsonCmd);
            }
        }
        /// <summary>
        /// Same flow as FlipV, for the horizontal flip.
        /// </summary>
        public bool FlipH
        {
            get
            {
                return m_clipContent.AttributeInfo.FlipH;
            }
            set
            {
                if (RecordStep) RedoUndoManager.UndoStack.Push(new FlipChangedCommand(this, value, m_clipContent.AttributeInfo.FlipH, "FlipH"));
                m_clipContent.AttributeInfo.FlipH = value;
                DoFlip(new KeyValuePair<string, string>("avfilter.hflip", m_clipContent.AttributeInfo.FlipH ? "1" : "0"), m_hID, m_hFlipName);
                string rotateFlipJsonCmd = GetRotateFlipJsonCmd();
                SendCmd(rotateFlipJsonCmd);
            }
        }

        private void FlipHExcute(object obj)
        {
            if (m_clipContent == null) return;
            FlipH = !FlipH;
        }

        /// <summary>
        /// Dictionary.Add throws on a duplicate name before the name reaches LUTS, so the two
        /// collections stay in step.
        /// </summary>
        public void AddLut(KeyValuePair<string,string> kv)
        {
            LUTSDic.Add(kv.Key, kv.Value);
            LUTS.Add(kv.Key);
        }

        /// <summary>
        /// Also removes the None entry that InitDefault put in LUTS.
        /// </summary>
        public void ClearLut()
        {
            LUTSDic.Clear();
            LUTS.Clear();
        }

        /// <summary>
        /// Returns the JSON for one basic-filter action and updates FilterBsc to match. With no
        /// filter yet it always adds one, even for neutral values; with a filter present, neutral
        /// values (1, 1, 0) delete it and anything else updates its properties.
        /// </summary>
        private string GetDoBasicStr(double cVal,double sVal,double bVal)
        {
            string addActionStr = string.Empty;
            if (m_clipContent == null) return addActionStr;
            if (m_clipContent.AttributeInfo.FilterBsc == null)
            {
                var c = GetAddBscFilterAction(cVal,sVal,bVal);
                m_clipContent.AttributeInfo.FilterBsc = c.Item1;
                addActionStr = CommandBuilder.BuildCommand(MovieCommand.ADD_FILTER, m_clipContent.AttributeInfo.FilterBsc);
                return addActionStr;
            }
            else
            {
                // Exact comparisons hold because DoBscCore leaves contrast and saturation at
                // exactly 1 when their sliders are 0, and brightness 0 maps to exactly 0.
                var isEmpty = cVal == 1 && sVal == 1 && bVal == 0;
                if (isEmpty)
                {
                    var dfilterbsc = new DeleteFilterContent() { FilterID = m_clipContent.AttributeInfo.FilterBsc.ID, Index = m_clipContent.Index, TrackID = m_clipContent.TrackID };
                    addActionStr = CommandBuilder.BuildCommand(MovieCommand.DELETE_FILTER, dfilterbsc);
                    m_clipContent.AttributeInfo.FilterBsc = null;
                    return addActionStr;
                }
                else
                {
                    m_basicDic.Clear();
                    m_basicDic.Add("av.contrast", cVal.ToString());
                    m_basicDic.Add("av.brightness", bVal.ToString());
                    m_basicDic.Add("av.saturation", sVal.ToString());
                    // The filter keeps the ID it got at creation; only its property dictionary is
                    // replaced.
                    m_clipContent.AttributeInfo.FilterBsc.Property = m_basicDic;
                    var bsc = m_clipContent.AttributeInfo.FilterBsc;
                    addActionStr = CommandBuilder.BuildCommand(MovieCommand.UPDATE_FILTER_BASE_ATTRIBUTE, bsc);
                    return addActionStr;
                }
            }
        }

        /// <summary>
        /// Clears queued work and runs the handler at once, so the basic filter is built from the
        /// current slider values right away.
        /// </summary>
        public void DoBsc()
        {
            if (m_doBasicEventQueue == null) return;
            m_doBasicEventQueue.Clear();
            m_doBasicEventQueue.OnHandler(null, null);
        }

        private bool DeleteCanExcute(object obj)
        {
            return true;
        }
        private void DeleteExcute(object obj)
        {
        }
        /// <summary>
        /// The property alone decides the change: value 1 adds the flip to CurrentState and 0
        /// removes it. Match then turns the state into operations; a null result leaves the
        /// previous m_optCmd in place.
        /// </summary>
        private void DoFlip(KeyValuePair<string, string> property,string filterID,string filterName)
        {
           
            
            string resultCmd = string.Empty;
            if (m_clipContent == null) return;
            if (property.Key == "avfilter.vflip")
            {
                if (property.Value == "1")
                {
                    RotateFlipStateManager.AddFlipV(m_clipContent.AttributeInfo.CurrentState);
                }
                else if (property.Value == "0")
                {
                    RotateFlipStateManager.SubFlipV(m_clipContent.AttributeInfo.CurrentState);
                }
            }
            else if (property.Key == "avfilter.hflip")
            {
                if (property.Value == "1")
                {
                    RotateFlipStateManager.AddFlipH(m_clipContent.AttributeInfo.CurrentState);
                }
                else if (property.Value == "0")
                {
                    RotateFlipStateManager.SubFlipH(m_clipContent.AttributeInfo.CurrentState);
                }
            }
            var flipouts = RotateFlipStateManager.Match(m_clipContent.AttributeInfo.CurrentState);
            if(flipouts != null)
            m_optCmd = flipouts.FirstOrDefault();
        }



        /// <summary>
        /// Builds the add action for a flip filter with the given ID and title and a single
        /// property.
        /// </summary>
        private Tuple<AddFilterContent, JsonActionBase> GetAddFilpFilterAction(KeyValuePair<string, string> propertyKeyValue,string filterID,string filterName)
        {
            Dictionary<object, object> dic = new Dictionary<object, object>();
            dic.Add(propertyKeyValue.Key, propertyKeyValue.Value);
            AddFilterContent addFilter = new AddFilterContent() {
                ID = filterID, Title = filterName, Index = m_clipContent.Index,
                TrackID = m_clipContent.TrackID, Property = dic
            };
            var addAct = new JsonActionBase(MovieCommand.ADD_FILTER, addFilter);
            var pair = Tuple.Create<AddFilterContent, JsonActionBase>(addFilter,addAct);
            
            return pair;
        }

        /// <summary>
        /// Uses the shared m_basicDic as the filter's properties, with the per-clip ID and the
        /// title piceq.
        /// </summary>
        private Tuple<AddFilterContent, JsonActionBase> GetAddBscFilterAction(double cVal,double sVal,double bVal)
        {
            

            m_basicDic.Clear();
            m_basicDic.Add("av.contrast", cVal.ToString());
            m_basicDic.Add("av.brightness", bVal.ToString());
            m_basicDic.Add("av.saturation", sVal.ToString());

            AddFilterContent addFilter = new AddFilterContent() {
                ID = m_bscID, Title = "piceq", Index = m_clipContent.Index,
                TrackID = m_clipContent.TrackID, Property = m_basicDic
            };
            var addAct = new JsonActionBase(MovieCommand.ADD_FILTER, addFilter);
            var pair = Tuple.Create<AddFilterContent, JsonActionBase>(addFilter, addAct);
            return pair;

        }
        /// <summary>
        /// Angles of 90 or 270 scale both axes by width over height; multiplying by 1f makes the
        /// division floating point, so a 1920 by 1080 clip gives about 1.78 rather than 1. Any
        /// other angle resets the scale to 1.
        /// </summary>
        private Tuple<AddFilterContent, JsonActionBase> GetAddRotateFilterAction(int angle)
        {
            
            Dictionary<object, object> dic = new Dictionary<object, object>();
            dic.Add("transition.fix_rotate_x", angle.ToString());
            m_rotateRatioY = m_rotateRatioX = 1;
            if (angle == 90 || angle == 270)
            {
                m_rotateRatioY = m_rotateRatioX = m_clipContent.RawModel.Width / (m_clipContent.RawModel.Height * 1f);
            }
            dic.Add("transition.scale_x", m_rotateRatioX.ToString());
            dic.Add("transition.scale_y", m_rotateRatioY.ToString());


            AddFilterContent addFilter = new AddFilterContent() {
                ID = m_rotateID, Title = "rotate", Index = m_clipContent.Index,
                TrackID = m_clipContent.TrackID, Property = dic
            };
            var addAct = new JsonActionBase(MovieCommand.ADD_FILTER, addFilter);

            var pair = Tuple.Create<AddFilterContent, JsonActionBase>(addFilter, addAct);

            return pair;
        }


        /// <summary>
        /// Rebuilds every rotate and flip filter from m_optCmd in one command: delete whichever of
        /// the three exist, then add the ones the operation needs. Example: an operation with Angle
        /// 90 and FlipH 1 adds a rotate filter with fix_rotate_x 270 and an hflip filter.
        /// </summary>
        private string GetRotateFlipJsonCmd()
        {
            string resultCmd = "";
            if (m_optCmd == null) return resultCmd;
            List<IAction> actions = new List<IAction>();
            var delHFilter = GetDelFilter(m_clipContent.AttributeInfo.FilterFlipH);
            if (delHFilter != null) actions.Add(delHFilter);

            var delVFilter = GetDelFilter(m_clipContent.AttributeInfo.FilterFlipV);
            if (delVFilter != null) actions.Add(delVFilter);

            var delRFilter = GetDelFilter(m_clipContent.AttributeInfo.FilterRotate);
            if (delRFilter != null) actions.Add(delRFilter);
            // The clip keeps only the filters the state adds back below (a rebuild re-sends them).
            m_clipContent.AttributeInfo.FilterFlipH = m_clipContent.AttributeInfo.FilterFlipV = m_clipContent.AttributeInfo.FilterRotate = null;

            // When the state is back at the original, only deletions are sent.
            if (Equals(m_clipContent.AttributeInfo.OriginalState, m_clipContent.AttributeInfo.CurrentState))
            {
                //操作后回到原始状态
                resultCmd = CommandBuilder.BuildMultActionCommand(actions);
                return resultCmd;
            }
            

            
            // The rotate filter gets 360 minus the matched angle, and only for a non-zero angle.
            if (m_optCmd.Angle != 0)
            {
                var angleFilterContent = GetAddRotateFilterAction(360 - m_optCmd.Angle);
                m_clipContent.AttributeInfo.FilterRotate = angleFilterContent.Item1;
                actions.Add(angleFilterContent.Item2);
            }
            if(m_optCmd.FlipH == 1)
            { //左右镜像
                var fpFilterContent = GetAddFilpFilterAction(new KeyValuePair<string, string>("avfilter.hflip", "1"), m_hID, m_hFlipName);
                m_clipContent.AttributeInfo.FilterFlipH = fpFilterContent.Item1;
                actions.Add(fpFilterContent.Item2);
            }
            if (m_optCmd.FlipV == 1)
            {
                //上下镜像
                var fpFilterContent = GetAddFilpFilterAction(new KeyValuePair<string, string>("avfilter.vflip", "1"), m_vID, m_vFlipName);
                m_clipContent.AttributeInfo.FilterFlipV = fpFilterContent.Item1;
                actions.Add(fpFilterContent.Item2);
            }
            resultCmd = CommandBuilder.BuildMultActionCommand(actions);
            return resultCmd;
        }
        /// <summary>
        /// Returns null when there is no filter to delete; the delete uses the clip's current index
        /// and track.
        /// </summary>
        private IAction GetDelFilter(ContentBase filterContent)
        {
            IAction delAction = null;
            if (filterContent != null)
            {
                var delhfilter = new DeleteFilterContent() { FilterID = filterContent.ID, Index = m_clipContent.Index, TrackID = m_clipContent.TrackID };
                delAction = new JsonActionBase(MovieCommand.DELETE_FILTER, delhfilter);
            }
            return delAction;
        }

        

        /// <summary>
        /// Empty strings are skipped. Playback is paused first when it is playing, and each command
        /// is logged together with its result.
        /// </summary>
        private void SendCmd(string json)
        {
            if (string.IsNullOrEmpty(json)) return;
            if (PlayManager != null)
            {
                if (PlayManager.Status == PlayStatus.PLAYING)
                {
                    PlayManager.Pause();
                }
            }
            var result = SelneTroClient.DefaultContext.SendCommand(json);

            string strResult = string.Format("execute clip property command:{0},result:{1}", json, result);

            SingletonBase<SolreVioLoger>.Instance.Log(LogType.INFO, strResult, null);
        }

        private int _angle;
        public int Angle {
            get { return _angle; }
            set {
                // The angle is a rotation step: the step back is 360 minus it.
                if (RecordStep) RedoUndoManager.UndoStack.Push(new AngleChangedCommand(this, value, 360 - value));
                _angle = value;
                DoRotate(_angle);
            }
        }
        /// <summary>
        /// Rotates CurrentState about the origin point by the given degrees, matches the new state,
        /// and sends the rotate and flip filters again.
        /// </summary>
        private void DoRotate(int rotateValue)
        {

            string resultCmd = string.Empty;
            RotateFlipStateManager.RotateUnWishClock(new MyPoint(0, 0, "C"), rotateValue, m_clipContent.AttributeInfo.CurrentState);
            var flipouts = RotateFlipStateManager.Match(m_clipContent.AttributeInfo.CurrentState);
            if (flipouts != null)
                m_optCmd = flipouts.FirstOrDefault();
            resultCmd = GetRotateFlipJsonCmd();
            SendCmd(resultCmd);
        }
        /// <summary>
        /// Each reference is nulled whether or not a delete was built, so the clip ends with no
        /// tracked filters; nothing is sent if none existed.
        /// </summary>
        private void ClearPropertyEffect()
        {
            List<IAction> actions = new List<IAction>();
            var delHFilter = GetDelFilter(m_clipContent.AttributeInfo.FilterFlipH);
            m_clipContent.AttributeInfo.FilterFlipH = null;
            if (delHFilter != null)
            {
                actions.Add(delHFilter);
            }
            var delVFilter = GetDelFilter(m_clipContent.AttributeInfo.FilterFlipV);
            m_clipContent.AttributeInfo.FilterFlipV = null;
            if (delVFilter != null)
            {
                actions.Add(delVFilter);
            }
            var delRFilter = GetDelFilter(m_clipContent.AttributeInfo.FilterRotate);
            m_clipContent.AttributeInfo.FilterRotate = null;
            if (delRFilter != null)
            {
                actions.Add(delRFilter);
            }

            var dellutFilter = GetDelFilter(m_clipContent.AttributeInfo.LutFilter);
            m_clipContent.AttributeInfo.LutFilter = null;
            if(dellutFilter != null)
            {
                actions.Add(dellutFilter);
            }

            var delbscFilter = GetDelFilter(m_clipContent.AttributeInfo.FilterBsc);
            m_clipContent.AttributeInfo.FilterBsc = null;
            if (delbscFilter != null)
            {
                actions.Add(delbscFilter);
            }
            
            if (actions.Count == 0) return;
            string r = CommandBuilder.BuildMultActionCommand(actions);
            SendCmd(r);
        }
        /// <summary>
        /// Linearly maps a percent from 0..1 onto newMin..newMax; values outside 0..1 extrapolate.
        /// Example: Fx(0.8, 1.2, 0.75) = 0.4 × 0.75 + 0.8 = 1.1.
        /// </summary>
        private double Fx(double newMin,double newMax,double percent)
        {
            double val = ((newMax - newMin) * percent + newMin);
            return val;
        }
        /// <summary>
        /// Maps slider units to filter values. Contrast 50 gives (50+100)/200 = 0.75 and so 1.1.
        /// Saturation is split: -50 gives Fx(0, 1, 0.5) = 0.5 and +50 gives Fx(1, 3, 0.5) = 2, so 0
        /// sits at 1 on both sides. Brightness 0 gives -0.3 + 0.6 × 0.5 = 0.
        /// </summary>
        private void DoBscCore()
        {
            var totalDistance = SliderMax - SliderMin;
            double cValue = 1;
            double sValue = 1;
            double bValue = 0;
            if(CVal != 0)
            {
                cValue = Fx(_cValLiftPartMin, _cValRightPartMin, (CVal - SliderMin) / totalDistance);
            }
            if (SVal != 0)
            {
                if (SVal < 0)
                {
                    sValue = Fx(0, 1, (SVal - SliderMin) / 100.0);
                }
                else
                {
                    sValue = Fx(1, 3, (((double)SVal - 0.0) / 100.0));
                }

            }
            
            bValue = Fx(_bValLiftPartMin, _bValRightPartMin, (BVal - SliderMin) / totalDistance);


            string actionCmd = GetDoBasicStr(cValue, sValue, bValue);
            if (string.IsNullOrEmpty(actionCmd)) return;
            SendCmd(actionCmd);
        }
        
        /// <summary>
        /// Compares two state lists point by point in order; null on either side, or a different
        /// length, counts as unequal.
        /// </summary>
        private bool Equals(List<MyPoint> source, List<MyPoint> target)
        {
            if (source == null || target == null) return false;
            if (source.Count != target.Count) return false;
            for (int i = 0; i < source.Count; i++)
            {
                if (!source[i].Equals(target[i])) return false;
            }
            return true;
        }
    }
}
