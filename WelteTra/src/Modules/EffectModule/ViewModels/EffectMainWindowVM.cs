/*
 * Builds the effect material library on a background task and hands the user's selection either to
 * a drag operation or to an add request. Materials come from the templates folder or, once the new
 * element configuration is ready, from the element service. They are grouped by category, with a
 * material named "none" moved to the head of its category, and all are copied into an "All"
 * category. BeforeAdd makes the clicked item the only selection, GetDTOData reads the selected
 * materials, and DoMouseMove and DoCmdAdd send them on different tokens.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using WelteTra.Modules.EffectModule.Models;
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

namespace WelteTra.Modules.EffectModule.ViewModels
{
    public class EffectMainWindowVM : ModulesBase
    {
        public EffectMainWindowVM() : base()
        {
            // True only while the selected timeline item exists and its content is AddClipContent.
            MessengerHelper.Register<ITimeLineItem>(this, TimeLineTokenType.CurrentSelectItem, t =>
                IsTimeLineSelected = t != null && t.ContentData is AddClipContent);
            loader = new EffectLoader();
            // Reload requests arrive as lists of client category files and are handled by
            // ReloadElems.
            Messenger.Default.Register<List<SelneTro.Models.Model.ResourceUpdateModels.ClientCategoryFile>>(this, MessageTokenType.Message_Token_ReloadEffectElements, ReloadElems);
        }

        public override void DoMouseMove(object obj)
        {
            BeforeAdd(obj);

            var models = GetDTOData();
            if (models == null)
                return;

            Messenger.Default.Send(models, EffectMsgTokenType.Effect_Token_MouseMove);
        }

        public override void DoCmdAdd(object obj)
        {
            BeforeAdd(obj);
            var models = GetDTOData();

            if (models == null)
                return;

            Messenger.Default.Send(models, MessageTokenType.Message_Token_AddEffects);
        }

        public override void LoadData()
        {
            Task.Run(() =>
            {
                var all = new MaterialModelCategory() { CategoryName = "All" };
                base.AddCategory(all);

                List<MaterialModelProxy> models = new List<MaterialModelProxy>();
                // Stays null if the element service throws. The error is logged, no material
                // categories are built, and the completion message is still sent.
                List<MaterialModel> lstMML = null;
                if (SelneTro.ElementsManager.ElementsService.IsNewConfigPrepared == false)
                {
                    string effecDir = Path.Combine(PathUtils.AppPath, "Configs", "Templates", "EffectNew");
                    lstMML = loader.LoadMultipleMaterial(effecDir).ToList();
                }
                else
                {
                    try
                    {
                        var newEffectElements =
                            SelneTro.ElementsManager.ElementsService
                            .GetElementsByRscType(SelneTro.Models.Model.ResourceUpdateModels.ResourceTypes.Effect);
                        lstMML = loader.LoadMultipleMaterial(newEffectElements).ToList();
                    }
                    catch (System.Exception ex)
                    {
                        SelneTro.Common.Log4Net.SolreVioLoger.Instance.Log(SelneTro.Common.Log4Net.LogType.Error, ex.Message, ex);
                    }
                }

                MaterialModelProxy mosaic = null;
                // A material whose DisplayName equals "none", ignoring case, is held back from the
                // normal lists. If several match, only the last one seen is kept.
                string searchModleName = "none";
                MaterialModelCategory category = null;

                if (lstMML != null && lstMML.Count != 0)
                {
                    //按类别对模版进行分组
                    var groups = lstMML.GroupBy(a => a.Category);
                    foreach (var group in groups)
                    {
                        var cate = new MaterialModelCategory();
                        cate.CategoryName = group.Key;

                        var orderModels = group.OrderBy(b => b.DisplayName);
                        // OrderBy is stable, so this second sort keeps the DisplayName order
                        // within each group while putting items whose IsOldResource is false
                        // first. For example, old A, new B, old C, new D becomes new B, new D, old
                        // A, old C.
                        if (SelneTro.ElementsManager.ElementsService.IsNewConfigPrepared)
                            orderModels = orderModels.OrderBy(b =>
                                ((SelneTro.Models.Model.ResourceUpdateModels.Category)b.ElementModel).IsOldResource);

                        foreach (var m in orderModels)
                        {
                            var listItem = new MaterialModelProxy(m);
                            if (m.DisplayName.Equals(searchModleName, System.StringComparison.OrdinalIgnoreCase))
                            {
                                category = cate;
                                mosaic = listItem;
                            }
                            else
                            {
                                cate.ItemsInfo.Add(listItem);
                                models.Add(listItem);
                            }
                        }
                        AddCategory(cate);
                    }

                    //添加默认特效到素材库
                    if (mosaic != null && category != null)
                    {
                        // Inserting at index 0 puts it at the head of its category. Adding it to
                        // "All" before the sorted rest puts it first there too.
                        category.ItemsInfo.Insert(0, mosaic);
                        all.ItemsInfo.Add(mosaic);
                    }

                    models.Sort((a, b) => a.Name.CompareTo(b.Name));

                    // "All" is first sorted by Name. With the new config, it is then stably
                    // re-sorted so new resources precede old ones, keeping name order within each
                    // part.
                    if (SelneTro.ElementsManager.ElementsService.IsNewConfigPrepared)
                        models = models.OrderBy(
                            it =>
                            ((SelneTro.Models.Model.ResourceUpdateModels.Category)it.RealData.ElementModel).IsOldResource).ToList();
                    models.ForEach(m => all.ItemsInfo.Add(m));
                    this.CurrentSelected = this.Categories.FirstOrDefault();
                }

                //加载完成，发送消息接收行转换或其它视频资料
                Messenger.Default.Send(SelneTro.Models.Model.ResourceUpdateModels.ResourceTypes.Effect, MessageTokenType.ModuleLoadCompleted);
            });
        }

        /// <summary>
        /// 双击或拖动素材时的权限和状态处理
        /// </summary>
        /// <param name="obj"></param>
        void BeforeAdd(object obj)
        {
            // A null argument keeps the current selection. Otherwise every selected item in the
            // current category is cleared and the argument, if it is a proxy, becomes the only
            // selection. A non-proxy argument therefore leaves nothing selected and no message is
            // sent.
            if (obj == null)
                return;

            foreach (var it in this.CurrentSelected.ItemsInfo)
                if (it.IsSelected)
                    it.IsSelected = false;

            var temp = (obj as MaterialModelProxy);
            if (temp != null)
                temp.IsSelected = true;
        }

        /// <summary>
        /// Collects RealData of the selected proxies in the current category, and returns null
        /// rather than an empty list when nothing is selected.
        /// </summary>
        List<MaterialModel> GetDTOData()
        {
            var models = this.CurrentSelected.ItemsInfo
                   .Where(n => n.IsSelected)
                   .Select(n => (n as MaterialModelProxy).RealData);

            if (models == null ||models.Count()==0)
                return null;

            return models.ToList();
        }
    }
}
