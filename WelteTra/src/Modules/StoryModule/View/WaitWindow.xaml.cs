/*
 * Shows a modal wait dialog that runs a given action on a BackgroundWorker and closes itself when
 * the worker completes. ShowWait creates the window, starts the work and then blocks in
 * ShowDialog.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WelteTra.Modules.StoryModule.View
{    
    public partial class WaitWindow : Window
    {
        private BackgroundWorker m_bgWorker;
        private static WaitWindow window;
        public WaitWindow()
        {
            InitializeComponent();
            // Owned by the application's main window so the dialog stays above it.
            this.Owner = Application.Current.MainWindow;
            InitWorker();
        }

        void btn_Close_Click(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        private void gridHeader_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                e.Handled = true;
                return;
            }

            try
            {
                DragMove();
            }
            catch(Exception ex)
            {
                SelneTro.Common.Base.SingletonBase<SelneTro.Common.Log4Net.SolreVioLoger>.Instance.Log(SelneTro.Common.Log4Net.LogType.Error, ex.Message, ex);
            }                   
        }

        //后台
        private void InitWorker()
        {
            m_bgWorker = new BackgroundWorker();
            m_bgWorker.RunWorkerCompleted += M_bgWorker_RunWorkerCompleted;
        }

        private void M_bgWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Close();
        }


        public void DoWork(DoWorkEventHandler workHandler)
        {
            // A busy worker ignores the call; removing the handler before adding it keeps the same
            // delegate from being attached twice.
            if (m_bgWorker.IsBusy) return;
            m_bgWorker.DoWork -= workHandler;
            m_bgWorker.DoWork += workHandler;
            m_bgWorker.RunWorkerAsync();
        }

        public static void ShowWait(Action action)
        {
            // RunWorkerAsync starts before ShowDialog. Completion is raised on the calling UI
            // thread and closes the window, which ends the ShowDialog call.
            window = new WaitWindow();
            window.DoWork((s, o) => { action(); });
            window.ShowDialog();
        }
    }
}
