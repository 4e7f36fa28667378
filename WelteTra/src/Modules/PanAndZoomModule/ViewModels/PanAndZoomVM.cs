/*
 * View model behind the Pan and Zoom list. LoadData fills categories on a background task, either
 * from template files under the app folder or from the element service, then announces completion.
 * A mouse move or add command first makes the pointed item the only selected one in the current
 * category, then sends the selected materials under a token: one for dragging, handled by the
 * view, and one for adding. It also tracks whether the timeline selection is a clip.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelneTro.Bll.Services;
using SelneTro.Common.Utls;
using SelneTro.ElementsManager;
using SelneTro.Models;
using SelneTro.Models.CustomerListBoxModel;
using SelneTro.Models.Interfaces;
using SelneTro.Models.JsonModels;
using SelneTro.Models.Model;
using SelneTro.Models.Model.EnumType;
using SelneTro.Models.Model.ResourceUpdateModels;
using SelneTro.StoryTimeline;
using SelneTro.StoryTimeline.Extensions;
using SelneTro.StoryTimeline.TimeLine;
using GalaSoft.MvvmLight.Messaging;

namespace WelteTra.Modules.PanAndZoomModule.ViewModels
{
    public class PanAndZoomVM : ModulesBase
    {
        #region Constructor

        public PanAndZoomVM()
        {
            // Keeps IsTimeLineSelected in step with the timeline's current item.
            MessengerHelper.Register<ITimeLineItem>(this, TimeLineTokenType.CurrentSelectItem, OnTimeLineItemSelected);
            loader = new PanAndZoomLoader();
            Messenger.Default.Register<List<ClientCategoryFile>>(this, MessageTokenType.ReloadElementInfo,
                 ReloadElems);
        }

        #endregion

        #region Interface Implement

        /// <summary>
        /// Sends nothing when no item is selected, so no drag starts.
        /// </summary>
        public override void DoMouseMove(object obj)
        {
            BeforeAdd(obj);
            var materials = GetDTOData();
            if (materials == null)
            {
                return;
            }
            Messenger.Default.Send(materials, PanAndZoomMsgTokenType.PanAndZoom_Token_MouseMove);
        }

        /// <summary>
        /// Same selection steps as DoMouseMove, but the list goes out under PanAndZoomInfoReceived
        /// instead of to the view.
        /// </summary>
        public override void DoCmdAdd(object obj)
        {
            BeforeAdd(obj);
            var materials = GetDTOData();
            if (materials == null)
            {
                return;
            }
            Messenger.Default.Send(materials, MessageTokenType.PanAndZoomInfoReceived);
        }

        #endregion

        #region Method Public

        /// <summary>
        /// Everything runs on a thread-pool task, including adding categories and setting
        /// CurrentSelected.
        /// </summary>
        public override void LoadData()
        {
            Task.Run(() =>
            {
                //左侧导航栏添加All分组
                var allCategory = new MaterialModelCategory() { CategoryName = "All" };
                base.AddCategory(allCategory);
                var models = new List<MaterialModelProxy>();
                List<MaterialModel> modelMaterial = null;

                // Without the new config, materials come from Configs/Templates/PanAndZoom under
                // the app path. Otherwise the element service is asked; a failure is logged and
                // modelMaterial stays null, so no categories beyond All are filled.
                if (!ElementsService.IsNewConfigPrepared)
                {
                    var sourceFolder = System.IO.Path.Combine(PathUtils.AppPath, "Configs", "Templates", "PanAndZoom");
                    modelMaterial = loader.LoadMultipleMaterial(sourceFolder).ToList();
                }
                else
                {
                    try
                    {
                        var data = ElementsService.GetElementsByRscType(ResourceTypes.PanAndZoom);
                        modelMaterial = loader.LoadMultipleMaterial(data).ToList();
                    }
                    catch (Exception ex)
                    {
                        SelneTro.Common.Base.SingletonBase<SelneTro.Common.Log4Net.SolreVioLoger>.Instance.Log(SelneTro.Common.Log4Net.LogType.Error, ex.Message, ex);
                    }


                }

                MaterialModelProxy noFillOne = null;
                // An item with this display name (any case) is held back and later put first in
                // its group and in All.
                string friendName = "none";
                MaterialModelCategory tempCategory = null;
                if (modelMaterial != null && modelMaterial.Count != 0)
                {
                    foreach (var group in modelMaterial.GroupBy(a => a.Category))
                    {
                        MaterialModelCategory tempGroup = new MaterialModelCategory();
                        tempGroup.CategoryName = group.Key;

                        var listGrouporder = group.OrderBy(b => b.DisplayName);
                        if (ElementsService.IsNewConfigPrepared)
                        {
                            // OrderBy is stable, so this keeps name order within each
                            // IsOldResource value and puts false first: B(old), A, C sorted by
                            // name gives A, B, C, then A, C, B.
                            listGrouporder = listGrouporder.OrderBy(b => (b.ElementModel as Category).IsOldResource);
                        }

                        foreach (var item in listGrouporder)
                        {
                            var model = new MaterialModelProxy(item);
                            if (item.DisplayName.Equals(friendName, StringComparison.OrdinalIgnoreCase))
                            {
                                tempCategory = tempGroup;
                                noFillOne = model;
                                // Skipped here so it is not added twice; noFillOne keeps the last
                                // such item seen.
                                continue;
                            }
                            tempGroup.ItemsInfo.Add(model);
                            models.Add(model);
                        }


                        AddCategory(tempGroup);
                    }

                    if (noFillOne != null && tempCategory != null)
                    {
                        tempCategory.ItemsInfo.Insert(0, noFillOne);
                        // Added to All before the sorted models, so it comes first there too.
                        allCategory.ItemsInfo.Add(noFillOne);
                    }

                    // List.Sort is not stable, but the OrderBy below is, so name order survives
                    // within each IsOldResource value.
                    models.Sort((a, b) => a.Name.CompareTo(b.Name));

                    if (ElementsService.IsNewConfigPrepared)
                    {
                        models = models.OrderBy(it => (it.RealData.ElementModel as Category).IsOldResource).ToList();
                    }

                    models.ForEach(a => {
                        allCategory.ItemsInfo.Add(a);
                    });
                    // Only runs when materials loaded; otherwise CurrentSelected is left as it
                    // was.
                    CurrentSelected = Categories.FirstOrDefault();
                }
                // Sent even when nothing loaded: the element service then sends the downloaded
                // elements for this module (ReloadElementInfo).
                Messenger.Default.Send(ResourceTypes.PanAndZoom, MessageTokenType.ModuleLoadCompleted);
            });
        }

        #endregion

        private void BeforeAdd(object obj)
        {
            if (obj == null)
            {
                return;
            }
            // Clears every selection in the current category so that at most the new item stays
            // selected. A null obj returns before this, leaving the selection untouched.
            foreach (IListBoxItemData info in CurrentSelected.ItemsInfo)
            {
                if (info.IsSelected)
                {
                    info.IsSelected = false;
                }
            }
            // A non-proxy obj leaves nothing selected, so GetDTOData then returns null.
            var currentSelected = obj as MaterialModelProxy;
            if (currentSelected != null)
            {
                currentSelected.IsSelected = true;
            }
        }

        private List<MaterialModel> GetDTOData()
        {
            // Collects the RealData of each selected item in the current category.
            var ml = from n in CurrentSelected.ItemsInfo where n.IsSelected select (n as MaterialModelProxy).RealData;
            if (ml == null || ml.Count() == 0)
            {
                // Callers return without sending anything when this is null.
                return null;
            }
            return ml.ToList();
        }

        private void OnTimeLineItemSelected(ITimeLineItem t)
        {
            // False for a null item or any content other than AddClipContent.
            this.IsTimeLineSelected = t != null && t.ContentData is AddClipContent;
        }
    }
}
