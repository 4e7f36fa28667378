using System;
using System.ComponentModel;

namespace SelneTro.Infrastructure.Events
{
    /// <summary>
    /// The validation state a dialog view reports.
    /// </summary>
    public class ErrorInfoChangedEventArgs : EventArgs
    {
        public ErrorInfoChangedEventArgs(IDataErrorInfo errorInfo)
        {
            this.ErrorInfo = errorInfo;
        }

        public IDataErrorInfo ErrorInfo { get; private set; }
    }
}
