/*
 * A named group of templates, shown as text by its GroupName.
 */
using SelneTro.Models.Model.Templates;
using System.Collections.ObjectModel;

namespace WelteTra.Modules.TemplateModule.ViewModels
{
   public class TpGroup
    {
        public string GroupName { get; set; }
        public ObservableCollection<TemplateModel> Items { get; set; }
        public TpGroup()
        {
            // Items starts empty instead of null, so it can be filled at once.
            Items = new ObservableCollection<TemplateModel>();
        }

        public override string ToString()
        {
            return GroupName;
        }
    }
}
