using System;
using System.ComponentModel;
using SelneTro.Infrastructure.Events;

namespace SelneTro.Infrastructure.Interfaces
{
    /// <summary>
    /// A dialog view that reports the validation state of what it edits.
    /// </summary>
    public interface IErrorInfoDialogView
    {
        event Action<ErrorInfoChangedEventArgs> ErrorInfoChanged;
        void RaiseErrorInfoChanged(IDataErrorInfo errorInfo);
    }
}
