/*
 * Transition counterpart of the text view model. It loads transition materials into categories on
 * a background task and sends the selected materials for dragging (Transition_Token_MouseMove) or
 * adding (AddMaterial). IsTimeLineSelected is set true once rather than tracking the timeline.
 * Items within a category are sorted by DisplayName. The All category is filled only after every
 * group, with its own sort by Name.
 */
using GalaSoft.MvvmLight.Messaging;
using WelteTra.Modules.TransitionModule.Models;
using SelneTro.Bll.Services;
using SelneTro.Common.Base;
using SelneTro.Common.Log4Net;
using SelneTro.Common.Utls;
using SelneTro.ElementsManager;
using SelneTro.Models;
using SelneTro.Models.CustomerListBoxModel;
using SelneTro.Models.Interfaces;
using SelneTro.Models.Model.EnumType;
using SelneTro.Models.Model.ResourceUpdateModels;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WelteTra.Modules.TransitionModule.ViewModels
{
    /// <summary>
    /// 转场子系统VM
    /// </summary>
    public class TranMainWindowVM : ModulesBase
    {
        public TranMainWindowVM()
        {
            // Set once here; nothing in this class changes it afterwards.
            IsTimeLineSelected = true;
            loader = new TransitionLoader();
            Messenger.Default.Register<List<ClientCategoryFile>>(this, MessageTokenType.ReloadTransition, ReloadElems);
        }

        /// <summary>
        /// 如果选中的元素不为空
        /// </summary>
        /// <param name="obj"></param>
        private void BeforeAdd(object obj)
        {
            // A null argument keeps the current selection. Otherwise the given proxy becomes the
            // only selected item in the current category.
            if (obj == null)
                return;

            foreach (IListBoxItemData a in CurrentSelected.ItemsInfo)
            {
                if (a.IsSelected)
                {
                    a.IsSelected = false;
                }
            }
            if (obj is MaterialModelProxy mtp)
            {
                mtp.IsSelected = true;
            }
        }

        /// <summary>
        /// 实现对象的拖拽
        /// </summary>
        /// <param name="obj"></param>
        public override void DoMouseMove(object obj)
        {
            BeforeAdd(obj);
            var materialModels = GetDTOData();
            if (materialModels == null)
            {
                return;
            }
            Messenger.Default.Send(materialModels, TransitionMsgType.Transition_Token_MouseMove);
        }

        /// <summary>
        /// 实现对象的选择添加
        /// </summary>
        /// <param name="obj"></param>
        public override void DoCmdAdd(object obj)
        {
            BeforeAdd(obj);
            var materialModels = GetDTOData();
            if (materialModels == null)
            {
                return;
            }
            // This uses the general AddMaterial token, where the text module uses AddTextMaterial.
            // Nothing is sent when no item is selected.
            Messenger.Default.Send(materialModels, MessageTokenType.AddMaterial);
        }

        /// <summary>
        /// 加载素材配置
        /// </summary>
        public override void LoadData()
        {
            Task.Run(() =>
            {
                #region New
                var allCate = new MaterialModelCategory()
                {
                    CategoryName = "All"
                };
                AddCategory(allCate);
                //所有的元素的同类引用
                var allItemsRef = new List<MaterialModelProxy>();
                // If ElementsService throws, the exception is logged and list stays null, leaving
                // only the empty All category.
                List<MaterialModel> list = null;

                //使用旧资源
                if (!ElementsService.IsNewConfigPrepared)
                {
                    // When the new configuration is not ready, resources are read from the
                    // TransitionNew folder under Configs/Templates.
                    string path = Path.Combine(PathUtils.AppPath, "Configs", "Templates", "TransitionNew");
                    list = loader
                           .LoadMultipleMaterial(path)
                           .ToList();
                }
                else
                {
                    //配置
                    try
                    {
                        var configs = ElementsService.GetElementsByRscType(ResourceTypes.Transition);
                        list = loader.LoadMultipleMaterial(configs).ToList();
                    }
                    catch (Exception ex)
                    {
                        SingletonBase<SolreVioLoger>.Instance.Log(LogType.Error, ex.Message, ex);
                    }
                }

                if (list != null && list.Count != 0)
                {
                    //组类型处理
                    foreach (var categroryGroup in list.GroupBy(a => a.Category))
                    {
                        var category = new MaterialModelCategory
                        {
                            CategoryName = categroryGroup.Key,
                        };

                        //需要排序
                        var sortedMaterials = categroryGroup.OrderBy(a => a.DisplayName);
                        //不使用旧资源时，优先新的配置
                        if (ElementsService.IsNewConfigPrepared)
                        {
                            // A stable second OrderBy puts items with IsOldResource false first
                            // and keeps DisplayName order within each half.
                            sortedMaterials = sortedMaterials.OrderBy(b => ((SelneTro.Models.Model.ResourceUpdateModels.Category)b.ElementModel).IsOldResource);
                        }

                        //子类型
                        foreach (var material in sortedMaterials)
                        {
                            var mp = new MaterialModelProxy(material);
                            category.ItemsInfo.Add(mp);
                            // Each proxy goes into both its category and allItemsRef, so All and
                            // the category hold the same objects.
                            allItemsRef.Add(mp);
                        }

                        AddCategory(category);
                    }
                    // List.Sort is not stable, but a stable OrderBy on IsOldResource follows. For
                    // example, Fade(old), Cut(new) and Wipe(new) end as Cut, Wipe, Fade when the
                    // new config is ready, and as Cut, Fade, Wipe otherwise.
                    allItemsRef.Sort((a, b) => a.Name.CompareTo(b.Name));       //各种组内元素集中起来排序
                    //优先处理新配置
                    if (ElementsService.IsNewConfigPrepared)
                    {
                        allItemsRef = allItemsRef.OrderBy(it => ((SelneTro.Models.Model.ResourceUpdateModels.Category)it.RealData.ElementModel).IsOldResource).ToList();
                    }
                    allItemsRef.ForEach(a =>
                    {
                        allCate.ItemsInfo.Add(a);
                    });
                    // This is set only when materials were loaded; otherwise CurrentSelected keeps
                    // its previous value.
                    CurrentSelected = Categories.FirstOrDefault();
                }
                #endregion

                // Sent after loading regardless of success: the element service then sends the
                // downloaded transitions (ReloadTransition).
                Messenger.Default.Send(ResourceTypes.Transition, MessageTokenType.ModuleLoadCompleted);
            });
        }

        /// <summary>
        /// 获取DTO数据
        /// </summary>
        /// <returns></returns>
        private List<MaterialModel> GetDTOData()
        {
            IEnumerable<MaterialModel> materialModels =
                CurrentSelected.ItemsInfo.Where((n) => n.IsSelected)
                .Select((n) => (n as MaterialModelProxy).RealData);
            // Returns null when nothing in the current category is selected. Count() enumerates
            // the query once, and ToList enumerates it again.
            if (materialModels == null || materialModels.Count() == 0)
            {
                return null;
            }
            var result = materialModels.ToList();
            return result;
        }
    }
}
