/*
 * Keeps a registry from region names to ContentControls and shows views by setting their Content.
 * Setting the attached region-name property on a ContentControl registers it in a static
 * dictionary, so every RegionManager instance shares the same regions. The add, get and remove
 * methods then look controls up by that name.
 */
using SelneTro.Infrastructure.Interfaces;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace WelteTra.Services
{
    public class RegionManager : DependencyObject, IRegionManager
    {
        /// <summary>
        /// 存储区域容器
        /// </summary>
        private static readonly Dictionary<string, ContentControl> m_regions = new Dictionary<string, ContentControl>();

        /// <summary>
        /// 区域名称
        /// </summary>
        public static readonly  DependencyProperty RegionNameProperty =
            DependencyProperty.RegisterAttached("RegionNameProperty", typeof(string), typeof(RegionManager), new PropertyMetadata(String.Empty, OnNameChanged));

        public static string GetRegionNameProperty(DependencyObject obj)
        {
            return (string)obj.GetValue(RegionNameProperty);
        }

        public static void SetRegionNameProperty(DependencyObject obj, string value)
        {
            obj.SetValue(RegionNameProperty, value);
        }

        /// <summary>
        /// Controls that are not ContentControls are ignored. Registration goes through the
        /// indexer, so a later control given the same name replaces the earlier one, and a renamed
        /// control keeps its old entry too.
        /// </summary>
        private static void OnNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ContentControl cc = d as ContentControl;
            if (null == cc) return;

            m_regions[e.NewValue.ToString()] = cc;
            Console.WriteLine(">> {0}", e.NewValue.ToString());
        }

        /// <summary>
        /// 从区域和视图中移除视图
        /// </summary>
        /// <param name="regionName"></param>
        /// <returns></returns>
        public bool RemoveViewFromRegion(string regionName)
        {
            // Only the content is cleared; the control stays registered, so the region can be
            // filled again later. Unknown names return false.
            if (!m_regions.ContainsKey(regionName)) return false;
            m_regions[regionName].Content = null;
            return true;
        }

        /// <summary>
        /// 根据区域的名称将视图添加到区域和视图中
        /// </summary>
        /// <param name="regionName"></param>
        /// <param name="view"></param>
        /// <returns></returns>
        public bool AddViewToRegion(string regionName, object view)
        {
            ContentControl cc;
            if (!m_regions.TryGetValue(regionName, out cc))
            {
                return false;
            }

            // Any view already shown in the region is replaced, not stacked.
            cc.Content = view;
            return true;
        }

        /// <summary>
        /// 根据区域名称获取显示的视图
        /// </summary>
        /// <param name="regionName"></param>
        /// <returns></returns>
        public object GetViewFromRegion(string regionName)
        {
            ContentControl cc;
            if (!m_regions.TryGetValue(regionName, out cc))
            {
                return null;
            }

            // Null here and for an unknown region look the same to the caller.
            return cc.Content;
        }
    }
}
