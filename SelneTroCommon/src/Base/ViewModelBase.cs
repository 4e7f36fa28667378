/*
 * Base for objects that notify property changes. SetProperty stores a value and raises
 * PropertyChanged only when it differs under the type's default equality. The expression overload
 * takes the property name from a () => Property lambda. Dispose follows the usual pattern, with an
 * empty virtual hook for derived classes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace SelneTro.Common.Base
{
    /// <summary>
    /// Property change notification for models and view models; holds no WPF type.
    /// </summary>
    [Serializable]
    public abstract class ViewModelBase : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Marks the backing field NonSerialized, so binary serialization does not try to carry the
        /// subscribers along with the object.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected ViewModelBase()
        {
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void OnPropertyChanged<T>(Expression<Func<T>> propertyExpression)
        {
            // Only a direct member access yields a name. Any other lambda body raises nothing.
            var member = propertyExpression.Body as MemberExpression;
            if (member != null)
                OnPropertyChanged(member.Member.Name);
        }

        protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            // Equal values return false and raise nothing. For example, setting "a" when storage
            // already holds "a" changes nothing.
            if (EqualityComparer<T>.Default.Equals(storage, value))
                return false;
            storage = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        public void Dispose()
        {
            // Passing true tells overrides that the call came from code rather than from
            // finalization.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
