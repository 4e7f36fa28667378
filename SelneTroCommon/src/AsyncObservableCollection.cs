/*
 * An ObservableCollection whose change notices reach each subscriber on that subscriber's own WPF
 * dispatcher thread. On every change the handler list is walked one handler at a time. A handler
 * whose target is a DispatcherObject owned by another thread gets a Reset notice, posted
 * asynchronously. Every other handler is called at once, on the changing thread, with the original
 * event arguments.
 */
namespace SelneTro.Common
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.Threading;
    using System.Windows.Threading;

    public class AsyncObservableCollection<T> : ObservableCollection<T>
    {
        private SynchronizationContext synchronizationContext = SynchronizationContext.Current;

        public AsyncObservableCollection()
        {
        }

        public AsyncObservableCollection(IEnumerable<T> list) : base(list)
        {
        }

        /// <summary>
        /// Handlers attach to this event rather than the base one, and OnCollectionChanged below
        /// raises only this event, so it can walk the invocation list itself.
        /// </summary>
        public override event NotifyCollectionChangedEventHandler CollectionChanged;

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            NotifyCollectionChangedEventHandler collectionChanged = this.CollectionChanged;
            if (collectionChanged != null)
            {
                Delegate[] invocationList = collectionChanged.GetInvocationList();
                for (int i = 0; i < invocationList.Length; i++)
                {
                    NotifyCollectionChangedEventHandler notifyChanged =
                        (NotifyCollectionChangedEventHandler)invocationList[i];
                    var dispatcherObject = (notifyChanged.Target as DispatcherObject);
                    Dispatcher dispatcher = (dispatcherObject != null) ? dispatcherObject.Dispatcher : null;
                    // A handler whose target is not a DispatcherObject, or whose dispatcher is the
                    // current thread's, takes the direct branch.
                    if (dispatcher != null && !dispatcher.CheckAccess())
                    {
                        // Posted at DataBind priority without waiting. A Reset is sent instead of
                        // e, so the handler re-reads the whole collection when it runs later, not
                        // a single change that may no longer match the list.
                        dispatcher.BeginInvoke(new Action(delegate ()
                        {
                            notifyChanged(this,
                                new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                        }), DispatcherPriority.DataBind, new object[0]);
                    }
                    else
                    {
                        notifyChanged(this, e);
                    }
                }
            }
        }

    }
}
