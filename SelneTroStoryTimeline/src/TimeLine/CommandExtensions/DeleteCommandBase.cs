/*
 * Base for undoable deletes. The constructor records each item under its index in the parent
 * panel, sorted by index, and subclasses do the removal through the abstract Execute. Undo hands
 * each item back with its recorded index, lowest first. The indexes are read when the command is
 * built, so it must be built before anything is removed.
 */
using System.Collections.Generic;
using System.Linq;
using SelneTro.Bll.Services;
using SelneTro.StoryTimeline.UndoRedo;

namespace SelneTro.StoryTimeline.TimeLine.CommandExtensions
{
    abstract class DeleteCommandBase : IExecuteCommand
    {
        protected TimeLinePanel timeLinePanel;
        protected TimeLineItemPanel parentPanel;
        private OptManager operatorManage;

        /// <summary>
        /// Location storage in the collection ,Key:index
        /// </summary>
        private Dictionary<int, TimeLineItemControl> itemDictionary;

        protected abstract void Execute(List<TimeLineItemControl> itemList);
        protected abstract void UnExecute(TimeLineItemControl item, int index);

        public DeleteCommandBase(TimeLineItemPanel parentPanel, List<TimeLineItemControl> itemList)
        {
            this.parentPanel = parentPanel;
            timeLinePanel = this.parentPanel.GetTimeLinePanel();
            operatorManage = timeLinePanel.Operator;

            itemDictionary = new Dictionary<int, TimeLineItemControl>();
            Dictionary<int, TimeLineItemControl> tempDictionary = new Dictionary<int, TimeLineItemControl>();
            foreach (TimeLineItemControl itemControl in itemList)
            {
                int itemIndex = this.parentPanel.Children.IndexOf(itemControl);
                // An item missing from the panel gets the next free negative key (-1, then -2 and
                // so on), so several such items don't collide. A repeat of an item already stored
                // keeps IndexOf's -1, and that key is already taken, so it is dropped below.
                if (itemIndex < 0 && !tempDictionary.ContainsValue(itemControl))
                {
                    // Items that are not direct children of the panel each get their own negative key.
                    itemIndex = -1 - tempDictionary.Keys.Count(k => k < 0);
                }
                // Duplicate entries in itemList share an index, so only the first one is kept.
                if (!tempDictionary.ContainsKey(itemIndex))
                {
                    tempDictionary.Add(itemIndex, itemControl);
                }
            }
            var result = tempDictionary.OrderBy(objDic => objDic.Key);

            itemDictionary = result.ToDictionary(t => t.Key, t => t.Value);
        }

        public void Execute()
        {
            List<TimeLineItemControl> itemControls = itemDictionary.Values.ToList();

            if (itemControls != null && itemControls.Count > 0)
            {
                Execute(itemControls);
            }
        }

        public void UnExecute()
        {
            UnExecuteList(itemDictionary);
        }
        /// <summary>
        /// Resumed 
        /// </summary>
        /// <param name="itemsDictionary"></param>
        protected virtual void UnExecuteList(Dictionary<int, TimeLineItemControl> itemsDictionary)
        {
            // Keys are visited lowest first, in the order the sorted dictionary was filled. With
            // items deleted from indexes 2 and 5, index 2 is restored before 5, so each lands back
            // in its old slot. Negative keys come before all others.
            foreach (var key in itemsDictionary.Keys)
            {
                var item = itemsDictionary[key];
                UnExecute(item, key);
            }
        }
    }
}
