/*
 * Binds a collection of ICategory groups and one current ICategory to read-only commands for mouse
 * press, mouse move, add, import and download.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace SelneTro.Models.Interfaces
{
    /// <summary>
    /// 自定义控件的数据接口
    /// </summary>
    public interface ICustomerListBoxData
    {
        ICategory CurrentSelected { get; set; }
        ICommand CmdPreviewMouseLeftButtonDown { get; }
        ICommand CmdMouseMove { get; }
        ICommand CmdAdd { get; }
        ICommand CmdImport { get; }
        ICommand CmdDownload { get; }
        ObservableCollection<ICategory> Categories { get; }
    }
}
