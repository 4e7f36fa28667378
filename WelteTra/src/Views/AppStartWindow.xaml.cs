using System;
using System.Threading.Tasks;
using System.Windows;
using WelteTra.AppStart;
using WelteTra.DialogViews;
using SelneTro.Common.Base;
using SelneTro.Common.Log4Net;
using SelneTro.Infrastructure.Entities;

namespace WelteTra.Views
{
    /// <summary>
    /// The start window: runs AppContextManager.Start off the UI thread, then hands over to the
    /// main window; the shell closes it through CloseLoadingWindow once it has rendered.
    /// </summary>
    public partial class AppStartWindow : Window
    {
        private bool m_started;

        public AppStartWindow()
        {
            InitializeComponent();
            SingletonBase<AppContextManager>.Instance.CloseLoadingWindow = CloseLoading;
            ContentRendered += AppStartWindow_ContentRendered;
        }

        private void AppStartWindow_ContentRendered(object sender, EventArgs e)
        {
            if (m_started)
                return;
            m_started = true;
            // Start blocks while the engines come up and marshals its own UI work.
            Task.Factory.StartNew(() => SingletonBase<AppContextManager>.Instance.Start())
                .ContinueWith(t =>
                {
                    if (!t.IsFaulted && t.Result)
                    {
                        SingletonBase<AppContextManager>.Instance.LoadMainWindow?.Invoke();
                        return;
                    }
                    SolreVioLoger.Instance.Log(LogType.FATAL, "SolreVio SelneTro start failed", t.Exception);
                    Dispatcher.Invoke(() =>
                    {
                        SingletonBase<DialogService>.Instance.ShowMessageDialog(new DialogOptions()
                        {
                            Buttons = ButtonType.OK,
                            DialogMessage = "SolreVio SelneTro failed to start."
                        });
                        System.Environment.Exit(1);
                    });
                });
        }

        private void CloseLoading()
        {
            Dispatcher.Invoke(() =>
            {
                SingletonBase<AppContextManager>.Instance.CloseLoadingWindow = null;
                if (IsLoaded)
                    Close();
            });
        }
    }
}
