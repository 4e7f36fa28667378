/*
 * Builds the animation material list from the templates folder and hands the user's pick either to
 * a drag operation or to an add request. LoadData groups the loaded materials into categories and
 * also builds an "All" category. BeforeAdd moves the selection onto the clicked item, and
 * GetDTOData collects the materials behind the selected items. DoMouseMove and DoCmdAdd then send
 * that list on different messenger tokens, and the view listens for the mouse-move token to start
 * the drag.
 */
using System.Collections.Generic;
using System.Linq;
using WelteTra.Modules.AnimationModule.Models;
using GalaSoft.MvvmLight.Messaging;
using SelneTro.StoryTimeline;
using System.IO;
using SelneTro.Common.Utls;
using SelneTro.Bll.Services;
using SelneTro.Models;
using SelneTro.Models.CustomerListBoxModel;
using SelneTro.Models.Interfaces;
using SelneTro.Models.JsonModels;
using SelneTro.Models.Model.EnumType;
using SelneTro.StoryTimeline.Extensions;
using SelneTro.StoryTimeline.TimeLine;

namespace WelteTra.Modules.AnimationModule.ViewModels
{
    public class AnimationMainWindowVM : ModulesBase
    {
        public AnimationMainWindowVM() : base()
        {
            // IsTimeLineSelected is true only while the current timeline item exists and holds
            // AddClipContent; a null item clears it.
            MessengerHelper.Register<ITimeLineItem>(this, TimeLineTokenType.CurrentSelectItem, t =>
                IsTimeLineSelected = t != null && t.ContentData is AddClipContent);
        }

        /// <summary>
        /// Makes the selection single: every selected item in the current category is cleared, then
        /// the passed proxy is selected. A null argument leaves the existing selection untouched. A
        /// non-proxy argument clears everything, so GetDTOData then returns null and nothing is
        /// sent.
        /// </summary>
        void BeforeAdd(object obj)
        {
            if (obj == null)
                return;

            //设置选中状态
            foreach (var item in this.CurrentSelected.ItemsInfo)
                if (item.IsSelected)
                    item.IsSelected = false;

            var temp = (obj as MaterialModelProxy);
            if (temp != null)
                temp.IsSelected = true;
        }

        public override void DoMouseMove(object obj)
        {
            //对双击事件特别处理,回滚当前鼠标移动选中的，方便添加不同的链接
            BeforeAdd(obj);

            var models = GetDTOData();
            if (models == null)
                return;

            // The view registered for this token receives the list and starts the drag.
            Messenger.Default.Send(models,
                                   AnimationMsgTokenType.Animation_Token_MouseMove);
        }

        public override void DoCmdAdd(object obj)
        {
            //对双击事件特别处理,回滚当前鼠标移动选中的，方便添加不同的链接
            BeforeAdd(obj);

            var models = GetDTOData();

            if (models == null)
                return;
            Messenger.Default.Send(models, MessageTokenType.Message_Token_AddAnimations);
        }

        /// <summary>
        /// 搜寻动画片段，显示素材列表以供选用
        /// </summary>
        public override void LoadData()
        {
            var all = new MaterialModelCategory() { CategoryName = "All" };
            this.Categories.Add(all);

            List<MaterialModelProxy> models = new List<MaterialModelProxy>();
            AnimationLoader loader = new AnimationLoader();
            string dynamicDir = Path.Combine(PathUtils.AppPath, "Configs", "Templates", "WebmAnimarions");

            List<MaterialModel> lstMML = loader.LoadMultipleMaterial(dynamicDir).ToList();

            if (lstMML.Count != 0)
            {
                // Each distinct Category value becomes its own category with items ordered by
                // DisplayName, and the same proxies are also collected for "All".
                var groups = lstMML.GroupBy(a => a.Category);
                foreach (var group in groups)
                {
                    var cate = new MaterialModelCategory();
                    cate.CategoryName = group.Key;

                    foreach (var m in group.OrderBy(b=>b.DisplayName))
                    {
                        var listItem = new MaterialModelProxy(m);

                        cate.ItemsInfo.Add(listItem);
                        models.Add(listItem);
                    }
                    this.Categories.Add(cate);
                }

                // "All" is ordered by Name rather than DisplayName, so its order can differ from
                // the per-category lists.
                models.Sort((a, b) => a.Name.CompareTo(b.Name));
                models.ForEach(m => all.ItemsInfo.Add(m));
                // Only reached when materials were loaded. With none, only "All" is added and
                // CurrentSelected keeps its earlier value.
                this.CurrentSelected = this.Categories.FirstOrDefault();
            }
        }

        /// <summary>
        /// Returns the real materials behind the selected proxies of the current category, or null
        /// when none is selected, so callers skip sending.
        /// </summary>
        List<MaterialModel> GetDTOData()
        {
            //从资源中取出选中的数据
            var models = CurrentSelected.ItemsInfo
                   .Where(n => n.IsSelected)
                   .Select(n => (n as MaterialModelProxy).RealData);

            if (models == null || models.Count() == 0)
                return null;

            return models.ToList();
        }
    }
}
