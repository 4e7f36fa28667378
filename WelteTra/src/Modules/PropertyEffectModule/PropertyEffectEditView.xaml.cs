/*
 * Code-behind for the property effect edit view, registered under the edit region as the
 * PropertyEffectModule view. It keeps its DataContext as a PropertyVM in m_dt. Slider events pass
 * changes on to that view model through DoBsc. The LUT combo box checks the selected name against
 * the view model's LUT dictionary before storing it as SelectedLUT. Every handler that uses m_dt
 * returns early while it is null.
 */
using SelneTro.Infrastructure.Commands;
using SelneTro.Infrastructure.Enums;
using SelneTro.Infrastructure.Events;
using SelneTro.Infrastructure.Interfaces;
using SelneTro.Models;
using SelneTro.Models.Ext;
using SelneTro.Models.JsonModels;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
namespace WelteTra.Modules.PropertyEffectModule
{
    /// <summary>
    /// PropertyEffectEditView.xaml 的交互逻辑
    /// </summary>
    public partial class PropertyEffectEditView : UserControl, IView
    {
        public PropertyEffectEditView()
        {
            InitializeComponent();
            // m_dt follows every DataContext change and becomes null when the new context is not a
            // PropertyVM.
            this.DataContextChanged += (s, e) => m_dt = this.DataContext as PropertyVM;
        }

        public string ModuleName
        {
            get { return "PropertyEffectModule"; }
        }

        public string RegionName
        {
            get { return RegionNames.EditRegion; }
        }

        PropertyVM m_dt;
        private void sliderTint_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            
        }

        private void btnApplyToAll_Click(object sender, RoutedEventArgs e)
        {

        }

        private void sliderSpeed_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            var sl = sender as Slider;
            if (sl == null)
                return;
        }

        private void TimeEdit_TextChanged(object sender, EventArgs e)
        {
        }

        public void Activate()
        {
            throw new NotImplementedException();
        }

        private void cmb3dlut_SelectionChanged_1(object sender, SelectionChangedEventArgs e)
        {
            // The IsLoaded check ignores selection changes raised before the control has loaded.
            if (!IsLoaded || m_dt == null) return;
            var comboBox = sender as ComboBox;
            if (comboBox == null) return;

            // "None" means no LUT and skips the lookup. Any other name must be a key in LUTSDic,
            // or SelectedLUT keeps its old value. The looked-up path only serves as that check.
            var nLut = comboBox.SelectedValue.ToString();
            var path = "";
            if (nLut != "None")
            {
                if (!m_dt.LUTSDic.TryGetValue(nLut, out path))
                {
                    Console.WriteLine("LUT not found");
                    return;
                }
            }
            m_dt.SelectedLUT = nLut;
        }

        private void slider_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (m_dt == null)
                return;
            var sl = sender as Slider;
            if (sl == null)
                return;

            // Only sliders whose Value is bound call DoBsc when the mouse is released.
            var be = sl.GetBindingExpression(Slider.ValueProperty);
            if (be == null)
                return;

            m_dt.DoBsc();


        }

        private void SliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (m_dt == null) return;
            var sl = sender as Slider;
            if (sl == null) return;
            m_dt.DoBsc();
            // After DoBsc has run, Tag holds the value from before this change as a boxed float.
            sl.Tag = (float)e.OldValue;
        }
    }

}
