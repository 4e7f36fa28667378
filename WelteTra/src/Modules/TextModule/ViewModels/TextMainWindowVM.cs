/*
 * View model for the text material list. LoadData builds categories on a background task, from
 * either the configuration folder or ElementsService. BeforeAdd and GetDTOData turn the current
 * selection into a list of MaterialModel. DoMouseMove sends that list for dragging and DoCmdAdd
 * sends it for adding. IsTimeLineSelected follows the timeline's current item, and ReloadText
 * messages go to ReloadElems.
 */
using GalaSoft.MvvmLight.Messaging;
using WelteTra.Modules.TextModule.Models;
using SelneTro.Bll.Services;
using SelneTro.Common.Base;
using SelneTro.Common.Log4Net;
using SelneTro.Common.Utls;
using SelneTro.ElementsManager;
using SelneTro.Models;
using SelneTro.Models.CustomerListBoxModel;
using SelneTro.Models.Interfaces;
using SelneTro.Models.JsonModels;
using SelneTro.Models.Model.EnumType;
using SelneTro.Models.Model.ResourceUpdateModels;
using SelneTro.StoryTimeline;
using SelneTro.StoryTimeline.TimeLine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace WelteTra.Modules.TextModule.ViewModels
{
	public class TextMainWindowVM : ModulesBase
	{
		public TextMainWindowVM()
		{
			MessengerHelper.Register<ITimeLineItem>(this, SelneTro.StoryTimeline.Extensions.TimeLineTokenType.CurrentSelectItem, OnTimeLineItemChecked);
			loader = new TextLoader();
			Messenger.Default.Register<List<ClientCategoryFile>>(this, MessageTokenType.ReloadText, ReloadElems);
		}

		/// <summary>
		/// 如果选中的元素不为空
		/// </summary>
		/// <param name="obj"></param>
		private void BeforeAdd(object obj)
		{
			// A null argument keeps the existing selection, so a multi-selection made in the list
			// is sent as is. Otherwise the given proxy becomes the only selected item in the
			// current category.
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
			// Nothing is sent when no item is selected. DoMouseMove and DoCmdAdd differ only in
			// their message token.
			if (materialModels == null)
			{
				return;
			}
			Messenger.Default.Send(materialModels, TextMsgTokenType.Text_Token_MouseMove);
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
			Messenger.Default.Send(materialModels, MessageTokenType.AddTextMaterial);
		}

		/// <summary>
		/// 加载素材配置
		/// </summary>
		public override void LoadData()
		{
			Task.Run(() =>
			{
				#region New
				{
					var allCategory = new MaterialModelCategory() { CategoryName = "All" };
					AddCategory(allCategory);

					// If ElementsService throws, the error is logged and list stays null. Only the
					// empty All category remains, and ModuleLoadCompleted is still sent.
					List<MaterialModel> list = null;
					if (!ElementsService.IsNewConfigPrepared)
					{
						//加载附件
						string path = Path.Combine(PathUtils.AppPath, "Configs", "Templates", "Text");
						list = loader.LoadMultipleMaterial(path).ToList();
					}
					else
					{
						try
						{
							var configs = ElementsService.GetElementsByRscType(ResourceTypes.Text);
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

							var sortedMaterials = categroryGroup.OrderBy(a => a.SortIndex);

							// OrderBy is stable, so this second sort makes IsOldResource the main
							// key and keeps SortIndex order within each group. For example,
							// A(SortIndex 2, new), B(1, old) and C(3, new) become A, C, B.
							if (ElementsService.IsNewConfigPrepared)
							{
								sortedMaterials = sortedMaterials.OrderBy(b => ((SelneTro.Models.Model.ResourceUpdateModels.Category)b.ElementModel).IsOldResource);
							}

							foreach (var material in sortedMaterials)
							{
								// One proxy object is shared by its category and by All, so
								// selection state set through one list shows in the other.
								var item = new MaterialModelProxy(material);
								category.ItemsInfo.Add(item);
								allCategory.ItemsInfo.Add(item);
							}
							AddCategory(category);
						}
						CurrentSelected = Categories.FirstOrDefault();
					}
				}
				#endregion

				Messenger.Default.Send(ResourceTypes.Text, MessageTokenType.ModuleLoadCompleted);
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
			// Count() enumerates the query. Callers read null, not an empty list, as no selection.
			if (materialModels == null || materialModels.Count() == 0)
			{
				return null;
			}
			var result = materialModels.ToList();
			return result;
		}

		private void OnTimeLineItemChecked(ITimeLineItem t)
		{
			// True only when the selected timeline item holds AddClipContent; a null item gives
			// false.
			IsTimeLineSelected = t != null && t.ContentData is AddClipContent;
		}
	}
}
