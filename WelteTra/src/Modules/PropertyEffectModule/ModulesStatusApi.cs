using System;
using System.Linq;
using SelneTro.Bll.Services;
using SelneTro.Bridge;
using SelneTro.Common;
using SelneTro.Models.JsonModels;
using SelneTro.StoryTimeline;
using SelneTro.StoryTimeline.Extensions;
using SelneTro.StoryTimeline.TimeLine;
using SelneTro.StoryTimeline.TimeLine.EnumType;
using SelneTro.StoryTimeline.TimeLine.Text;
using WelteTra.Modules.PlayerMainModel;

namespace WelteTra.Modules.PropertyEffectModule
{
    /// <summary>
    /// The edit panels' side of the bridge: "ModulesStatus.SelectedClipContent" opens the edit
    /// panel of the first selected item (the timeline module shows it in the edit region),
    /// "ModulesStatus.UpdatePreviewEdit" goes to the preview overlay.
    /// </summary>
    public static class ModulesStatusApi
    {
        public static void Register(Func<OptManager> opt)
        {
            Entry.Instance.Register("ModulesStatus.SelectedClipContent", r =>
            {
                SelectedClipContent(r.Data as SelectedClipContentEntity, opt());
                return new ResponseEntity();
            });
            Entry.Instance.Register("ModulesStatus.UpdatePreviewEdit", r =>
            {
                DiagramCanvasManagement.Get_Instance.UpdatePreviewEdit(r.Data as UpdatePreviewEditEntity, opt());
                return new ResponseEntity();
            });
        }

        static void SelectedClipContent(SelectedClipContentEntity entity, OptManager opt)
        {
            var first = entity?.SelectionElementList?.FirstOrDefault();
            if (first == null)
                MessengerHelper.Send(TimeLineTokenType.CloseEdit, true);
            // false: the image clip whose panel is open was selected again.
            else if (entity.UpdateProperties)
                ShowEdit(first, opt);
        }

        /// <summary>
        /// Sends the edit message the timeline module opens the item's panel on.
        /// </summary>
        internal static void ShowEdit(ITimeLineItem item, OptManager opt)
        {
            var data = item.ContentData;
            switch (item.TimeLineItemType)
            {
                case TimeLineItemType.Text when data is AddClipContent text:
                    // A text's filter carries its clip's ID.
                    MessengerHelper.Send(TimeLineTokenType.TextEdit, Tuple.Create(opt, text, text.ID, (item as TextItem)?.HtmlFile));
                    break;
                case TimeLineItemType.Media when data is AddClipContent clip:
                    MessengerHelper.Send(TimeLineTokenType.MediaEdit, clip);
                    break;
                case TimeLineItemType.Transition when data is AddTransitionContent transition:
                    MessengerHelper.Send(TimeLineTokenType.TransitionEdit, Tuple.Create(transition, opt));
                    break;
                case TimeLineItemType.Audio when data is AudioClipContent:
                case TimeLineItemType.MediaVideo when data is AudioClipContent:
                    MessengerHelper.Send(TimeLineTokenType.AudioEdit, (AudioClipContent)data);
                    break;
                default:
                    MessengerHelper.Send(TimeLineTokenType.CloseEdit, true);
                    return;
            }
            // The panels clear it when they close.
            SystemState.IsEditState = true;
        }
    }
}
