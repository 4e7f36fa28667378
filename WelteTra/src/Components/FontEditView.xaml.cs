/*
 * Forwards edits and selection changes from the txtFontContent box to FontEditVM. The text and
 * selection handlers are attached when the box gains focus and detached when it loses focus.
 * Changes raised while it is unfocused are therefore not passed to the view model. Through IView
 * it names itself "FontModule" in the edit region.
 */
using SelneTro.Common.Base;
using SelneTro.Common.Log4Net;
using SelneTro.Infrastructure.Enums;
using SelneTro.Infrastructure.Interfaces;
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;

namespace WelteTra.Components
{
    /// <summary>
    /// Interaction logic for FontEditView.xaml
    /// </summary>
    public partial class FontEditView : UserControl, IView
    {
        FontEditVM _ViewModel;
        /// <summary>
        /// Wires only the focus handlers; the public constructor chains through here, so every
        /// instance gets them before its view model is set.
        /// </summary>
        private FontEditView()
        {
            this.InitializeComponent();
            txtFontContent.GotFocus += TxtFontContent_GotFocus;
            txtFontContent.LostFocus += TxtFontContent_LostFocus;
        }
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
        }

        public FontEditView(FontEditVM viewModel) : this()
        {
            try
            {
                this._ViewModel = viewModel;
                this.DataContext = viewModel;
            }
            catch (Exception ex)
            {
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.ERROR, ex.StackTrace, ex);
            }

        }

        private void TxtFontContent_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            // Detaching here undoes the attach made in the GotFocus handler.
            txtFontContent.SelectionChanged -= TxtFontContent_SelectionChanged;
            txtFontContent.TextChanged -= TxtFontContent_TextChanged;
        }

        private void TxtFontContent_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            txtFontContent.SelectionChanged += TxtFontContent_SelectionChanged;
            txtFontContent.TextChanged += TxtFontContent_TextChanged;
        }

        private void TxtFontContent_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Every change in the event is read, in the order it is reported.
                foreach (var change in e.Changes)
                {
                    // Removal is handled before addition, so a replace, e.g. typing one character
                    // over three selected ones, sends RemoveText(offset, 3) then AddText(offset,
                    // 1, text).
                    if (change.RemovedLength > 0)
                    {
                        _ViewModel.RemoveText(change.Offset, change.RemovedLength);
                    }
                    if (change.AddedLength > 0)
                    {
                        // The view model gets the whole current text plus offset and length, not
                        // the inserted substring.
                        _ViewModel.AddText(change.Offset, change.AddedLength, txtFontContent.Text);
                    }
                }
            }
            catch (Exception ex)
            {
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.ERROR, ex.StackTrace, ex);
            }
        }

        private void TxtFontContent_SelectionChanged(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // A length of zero reports a plain caret position.
                _ViewModel.SetSelection(txtFontContent.SelectionStart, txtFontContent.SelectionLength);
            }
            catch (Exception ex)
            {
                SingletonBase<SolreVioLoger>.Instance.Log(LogType.ERROR, ex.StackTrace, ex);
            }
        }

        public string ModuleName => "FontModule";

        public string RegionName => RegionNames.EditRegion;

        /// <summary>
        /// Nothing needs to happen when this view is activated.
        /// </summary>
        public void Activate()
        {
        }
    }
}
