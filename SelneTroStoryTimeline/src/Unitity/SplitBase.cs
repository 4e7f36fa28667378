/*
 * Splits a timeline item in two at a playhead time and merges split pieces back, for whatever
 * content type T sits on the control's Tag. Subclasses supply three type-specific steps: building
 * the trim command, creating the material for the second half, and adding that half as a new
 * control. Split first trims the source to end at the split point, then asks AddSplitItem for the
 * remainder. On success it submits all actions to CommandFactory as one command and resizes the
 * source control from its new In/Out. The second Split overload and Merge only retime the source
 * item.
 */
using SelneTro.Common.Base;
using SelneTro.Common.Log4Net;
using SelneTro.Models;
using SelneTro.Models.JsonModels;
using SelneTro.Models.Model;
using SelneTro.StoryTimeline.Manage;
using SelneTro.StoryTimeline.TimeLine;

namespace SelneTro.StoryTimeline.Unitity
{
    public abstract class SplitBase<T> : UnitityLog, ISplit where T : ContentBase
    {
        protected abstract CommandModel GetUpdateCommand(T content, int startIn, int endOut);
        protected abstract MaterialModel CreateMaterialModel(T content, int newIn, int len);
        protected abstract TimeLineItemControl AddSplitItem(TimeLineItemControl srcItemControl, MaterialModel newModel, out CommandModel commandModel);
        /// <summary>
        /// 拆分
        /// </summary>
        /// <param name="itemControl"></param>
        /// <param name="currentTime"></param>
        /// <returns></returns>
        public TimeLineItemControl Split(TimeLineItemControl itemControl, double currentTime)
        {
            if (itemControl == null)
            {
                Log(LogType.WARN, "split timelineitemcontrol is empty.");
                return null;
            }
            T content = itemControl.Tag as T;
            if (content == null)
            {
                Log(LogType.WARN, string.Format("split timelineitemcontrol {0} is empty.", typeof(T).ToString()));
                return null;
            }
            CommandModel cmdModel = new CommandModel();
            Log(LogType.INFO, string.Format("start split {0}", itemControl.TimeLineItemType.ToString()));
            // The split point's offset from the item's start, converted by
            // TimeConverter.GetFPSLength, is the length kept by the first half.
            int halfFpsLen = TimeConverter.GetFPSLength((int)(currentTime - itemControl.StartTime));
            int startIn = int.Parse(content.In);
            int endOut = int.Parse(content.Out);
            // The first half keeps its In and ends at In plus that length, passed through
            // TimeConverter.GetOut.
            int newEndOut = TimeConverter.GetOut(startIn + halfFpsLen);
            CommandModel firstSplitCmd = GetUpdateCommand(content, startIn, newEndOut);
            if (firstSplitCmd != null)
            {
                cmdModel.Add(firstSplitCmd.JsonContentList);
            }
            //2.create new split item and add into parent.
            int newFpsLen = TimeConverter.GetFPSLength(endOut - startIn);
            //新生成的切片的入点时间戳，关键帧中的入点位置 
            int newIn = TimeConverter.GetFPSLength((int)(currentTime - itemControl.StartTime)) + content.RawModel.In + (int)itemControl.StartTick;
            // The new material's In is the converted split offset plus the raw material's In and
            // the control's StartTick. It is given the converted length of the original whole
            // In-to-Out span.
            MaterialModel rawModel = CreateMaterialModel(content, newIn, newFpsLen);
            CommandModel secondSplitCmd = null;
            TimeLineItemControl newItem = AddSplitItem(itemControl, rawModel, out secondSplitCmd);
            //add失败
            if (newItem == null)
            {
                // The first-half command was already built when adding fails, so the trim is built
                // again with the original In and Out before returning null.
                GetUpdateCommand(content, startIn, endOut);//回滚第一步
                Log(LogType.INFO, string.Format("end split {0} fail.", itemControl.TimeLineItemType.ToString()));
                return null;
            }

            if (newItem != null && secondSplitCmd != null)
            {
                cmdModel.Add(secondSplitCmd.JsonContentList);
            }

            // The source control is resized only after both halves exist, reading the trimmed
            // In/Out from its content.
            UpdateTimeLineItemControl(itemControl);
            Log(LogType.INFO, string.Format("end split {0}", itemControl.TimeLineItemType.ToString()));
            // An empty batch is not submitted.
            if (cmdModel.JsonContentList.Count > 0)
            {
                SingletonBase<CommandFactory>.Instance.AddCommand(cmdModel);
            }

            return newItem;
        }

        /// <summary>
        /// 更新itemconrol
        /// </summary>
        /// <param name="itemControl"></param>
        protected virtual void UpdateTimeLineItemControl(TimeLineItemControl itemControl)
        {
            T content = itemControl.Tag as T;
            int startIn = int.Parse(content.In);
            int endOut = int.Parse(content.Out);
            // EndTick is StartTick plus the converted In-to-Out length, so Duration equals that
            // length; the Tag must hold a T with numeric In and Out.
            itemControl.EndTick = TimeConverter.GetFPSLength(endOut - startIn) + itemControl.StartTick;
            itemControl.Duration = itemControl.EndTick - itemControl.StartTick;
        }
        /// <summary>
        /// 添加项切分
        /// </summary>
        /// <param name="srcItemControl"></param>
        /// <param name="newItemControl"></param>
        /// <param name="currentTime"></param>
        /// <returns></returns>
        public CommandModel Split(TimeLineItemControl srcItemControl, TimeLineItemControl newItemControl, double currentTime)
        {
            if (srcItemControl == null)
            {
                Log(LogType.WARN, "split timelineitemcontrol is empty.");
                return null;
            }
            T content = srcItemControl.Tag as T;
            if (content == null)
            {
                Log(LogType.WARN, string.Format("split timelineitemcontrol {0} is empty.", typeof(T).ToString()));
                return null;
            }

            Log(LogType.INFO, string.Format("start split {0}", srcItemControl.TimeLineItemType.ToString()));
            // Here the offset is used raw, without conversion: StartTime 200, currentTime 260 and
            // In 40 give a new Out of 100.
            int len = (int)(currentTime - srcItemControl.StartTime);
            int startIn = int.Parse(content.In);
            int endOut = int.Parse(content.Out);

            //项的并入点off
            int effectedEndOff = startIn + len;

            // Only the source is trimmed and resized, and the command is returned rather than
            // submitted to CommandFactory.
            var firstSplitCmd = GetUpdateCommand(content, startIn, effectedEndOff);
            UpdateTimeLineItemControl(srcItemControl);
            Log(LogType.INFO, string.Format("end split {0}", srcItemControl.TimeLineItemType.ToString()));
            return firstSplitCmd;
        }
        /// <summary>
        /// 切片条目合并
        /// </summary>
        /// <param name="itemControl"></param>
        /// <param name="newItem"></param>
        public void Merge(TimeLineItemControl itemControl, TimeLineItemControl newItem)
        {
            //end time
            int length = (int)(TimeConverter.GetOut((int)(newItem.StartTime + newItem.Duration)) - itemControl.StartTime);

            T content = itemControl.Tag as T;

            // The merged item uses its start time as In and runs to the converted end of newItem:
            // an item at 100 merged with one at 300 lasting 50 gets length GetOut(350) - 100.
            int startIn = (int)(itemControl.StartTime);
            int endOut = startIn + length;
            var temp = GetUpdateCommand(content, startIn, endOut);
            // This command is submitted directly, and newItem itself is left as it is.
            if (temp != null && temp.JsonContentList.Count > 0)
            {
                SingletonBase<CommandFactory>.Instance.AddCommand(temp);
            }
            UpdateTimeLineItemControl(itemControl);
        }
    }
}
