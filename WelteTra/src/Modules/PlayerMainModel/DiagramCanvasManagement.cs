/*
 * Keeps one shared canvas and passes its font-item selections to a font editor that is supplied
 * later. Until SetFontEditManagement is called, selections are ignored. Callers can select the
 * first font item as a default. A preview-edit request picks a text element, preferring one that
 * is also selected, and opens it for editing.
 */
using WelteTra.Components.FontPropertyEdit;
using WelteTra.Primitives.Controls;
using System.Linq;
using SelneTro.Bll.Services;
using SelneTro.StoryTimeline;
using SelneTro.StoryTimeline.TimeLine.EnumType;
using WelteTra.Modules.PropertyEffectModule;

namespace WelteTra.Modules.PlayerMainModel
{
    class DiagramCanvasManagement
    {
        private static DiagramCanvasManagement diagramCanvasManagement;

        public static DiagramCanvasManagement Get_Instance
        {
            get
            {
                // Created on first access, so every caller shares the same canvas and editor link.
                if (diagramCanvasManagement == null)
                    diagramCanvasManagement = new DiagramCanvasManagement();
                return diagramCanvasManagement;
            }
        }

        FontEditManagement fontEditManagement;

        DiagramCanvas diagramCanvas;

        public DiagramCanvas DiagramCanvas
        {
            get { return diagramCanvas; }
        }

        private DiagramCanvasManagement()
        {
            diagramCanvas = new DiagramCanvas
            {
                ClipToBounds = true,
                SnapsToDevicePixels = true,
            };
            diagramCanvas.SelectionChanged += DiagramCanvas_SelectionChanged;
        }

        private void DiagramCanvas_SelectionChanged(object sender, Primitives.Controls.SelectionChangedEventArgs e)
        {
            // Selections of other item types are dropped, as are any made before an editor is set.
            if (fontEditManagement != null && e.SelectItem is FontCanvasItem)
                fontEditManagement.SetSelectionItem((FontCanvasItem)e.SelectItem);
        }

        public void SetFontEditManagement(FontEditManagement editManagement)
        {
            fontEditManagement = editManagement;
        }

        public void SetDefaultSelectionCanvasItem()
        {
            var firstFont = diagramCanvas.Children.OfType<FontCanvasItem>()?.FirstOrDefault();
            // An empty canvas gives null, so nothing happens; an item that cannot be selected or
            // is already selected is left alone.
            if (firstFont != null && firstFont.SelectEnable && !firstFont.Selected)
            {
                diagramCanvas.SelectedItem = firstFont;
            }
        }

        /// <summary>
        /// Answers ModulesStatus.UpdatePreviewEdit: the text at the playhead (a selected one
        /// first) is opened for editing on this overlay.
        /// </summary>
        public void UpdatePreviewEdit(UpdatePreviewEditEntity entity, OptManager opt)
        {
            var texts = entity?.EditElementList?.Where(i => i.TimeLineItemType == TimeLineItemType.Text).ToList();
            // With texts A and B and a selection list holding B, this picks B. With no selection
            // list, Contains gives null, the test fails, and A is picked.
            var text = texts?.FirstOrDefault(i => entity.SelectionElementList?.Contains(i) == true) ?? texts?.FirstOrDefault();
            if (text != null)
                ModulesStatusApi.ShowEdit(text, opt);
        }
    }
}
