/*
 * A selectable, editable WPF item that sits on a DiagramCanvas and manages its own size, position
 * and render transforms. Mouse previews feed selection and edit state to the parent DiagramCanvas,
 * which owns the selected item and the current editor. Scale, skew and rotate are all kept as
 * children of one TransformGroup in RenderTransform, created on demand by the Get*Transform
 * helpers. Those helpers are shared by the resize, scale, rotate and size-changed code, so the
 * first one to run builds the group. Resizing while rotated shifts Canvas.Left/Top so the element
 * does not appear to jump.
 */
using WelteTra.Primitives.Interfaces;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace WelteTra.Primitives.Controls
{
    /// <summary>
    /// The template must supply a Viewbox named contentViewBox and a MoveThumb named
    /// PART_MoveThumb; if either is missing, the lookups in OnApplyTemplate leave the field null.
    /// </summary>
    [TemplatePart(Name = "contentViewBox", Type = typeof(Viewbox))]
    [TemplatePart(Name = "PART_MoveThumb", Type = typeof(MoveThumb))]
    public class CanvasItem : ContentControl, ISelectable, IEditable
    {
        /// <summary>
        /// 当前旋转的角度
        /// </summary>
        private double rotate;

        /// <summary>
        /// Only OnRotateCompleted writes the backing field internally, storing the AngleChange of
        /// the last completed rotation.
        /// </summary>
        public double Rotate
        {
            set { rotate = value; }
            get { return rotate; }
        }

        /// <summary>
        /// Assigned once in the constructor and never changed afterwards.
        /// </summary>
        private Guid id;
        /// <summary>
        /// 每个图元的唯一标识
        /// </summary>
        public Guid ID => id;

        /// <summary>
        /// 内容容器，用来实现绘画功能
        /// </summary>
        private Viewbox contentBox;
        /// <summary>
        /// Null until OnApplyTemplate has run.
        /// </summary>
        public Viewbox ContentBox => contentBox;

        #region 自定义 DependencyProperty
        /// <summary>
        /// Defaults to true; each change toggles the move thumb's visibility through
        /// UpdateMoveEnable.
        /// </summary>
        public static readonly DependencyProperty SelectEnableProperty = DependencyProperty.Register("SelectEnable", typeof(bool), typeof(CanvasItem), new FrameworkPropertyMetadata(true, SelectEnablePropertyChangedCallback));
        public static readonly DependencyProperty SelectedProperty = DependencyProperty.Register("Selected", typeof(bool), typeof(CanvasItem), new FrameworkPropertyMetadata(false));
        public static readonly DependencyProperty EditableProperty = DependencyProperty.Register("Editable", typeof(bool), typeof(CanvasItem), new FrameworkPropertyMetadata(true));
        public static readonly DependencyProperty EditingProperty = DependencyProperty.Register("Editing", typeof(bool), typeof(CanvasItem), new FrameworkPropertyMetadata(false));
        /// <summary>
        /// Defaults to 0. A change only reaches an existing ScaleTransform and does not create one,
        /// so values set before the first size change are not applied.
        /// </summary>
        public static readonly DependencyProperty ScaleSpeedProperty = DependencyProperty.Register("ScaleSpeed", typeof(double), typeof(CanvasItem), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsMeasure, ScaleSpeed_Changed));

        /// <summary>
        /// Null until the template is applied, which is why UpdateMoveEnable checks it.
        /// </summary>
        private MoveThumb moveThumb;
        #endregion

        #region 自定义路由事件

        /// <summary>
        /// 自定义旋转路由事件
        /// </summary>
        public static readonly RoutedEvent RotateCompleteEvent = EventManager.RegisterRoutedEvent("RotateComplete", RoutingStrategy.Bubble, typeof(RotateCompletedEventHandler), typeof(CanvasItem));

        #endregion

        static CanvasItem()
        {
            // Points the default style at this type so the theme template that provides the named
            // parts is used.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(CanvasItem), new FrameworkPropertyMetadata(typeof(CanvasItem)));
        }
        public CanvasItem()
        {
            id = Guid.NewGuid();
            // The SizeChanged handler keeps the scale center tied to the current size, and its
            // first run creates the TransformGroup with a ScaleTransform.
            this.SizeChanged += CanvasItem_SizeChanged;
        }

        /// <summary>
        /// 元素是否可以被选中
        /// </summary>
        public bool SelectEnable
        {
            set { SetValue(SelectEnableProperty, value); }
            get { return (bool)GetValue(SelectEnableProperty); }
        }
        /// <summary>
        /// 元素是否能被选中属性改变
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void SelectEnablePropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as CanvasItem)?.UpdateMoveEnable();
        }

        /// <summary>
        /// 元素是否被选中(被DiagramCanvas改变)
        /// </summary>
        public bool Selected
        {
            set { SetValue(SelectedProperty, value); }
            get
            {
                return (bool)GetValue(SelectedProperty);
            }
        }

        /// <summary>
        /// 指示元素是否可以被编辑(双击进入编辑模式)
        /// </summary>
        public bool Editable
        {
            set { SetValue(EditableProperty, value); }
            get { return (bool)GetValue(EditableProperty); }
        }

        /// <summary>
        /// 元素是否处于编辑状态(被DiagramCanvas改变)
        /// </summary>
        public bool Editing
        {
            set { SetValue(EditingProperty, value); }
            get { return (bool)GetValue(EditingProperty); }
        }

        /// <summary>
        /// 缩放速度
        /// </summary>
        public double ScaleSpeed
        {
            get { return (double)this.GetValue(ScaleSpeedProperty); }
            set { this.SetValue(ScaleSpeedProperty, value); }
        }

        /// <summary>
        /// 缩放速度改变时，将scaleTransform的ScaleX和ScaleY都设置为新值
        /// </summary>
        private static void ScaleSpeed_Changed(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            CanvasItem contentText = sender as CanvasItem;
            TransformGroup transformGroup = contentText.RenderTransform as TransformGroup;
            // Only the first ScaleTransform in the group is updated. If RenderTransform is not a
            // TransformGroup, nothing changes.
            ScaleTransform scaleTransform = transformGroup?.Children.OfType<ScaleTransform>().FirstOrDefault();
            if (scaleTransform != null)
            {
                var speed = (double)e.NewValue;
                scaleTransform.ScaleX = speed;
                scaleTransform.ScaleY = speed;
            }
        }

        #region 自定义路由事件

        /// <summary>
        /// 图元旋转完成路由事件
        /// </summary>
        public event RotateCompletedEventHandler RotateComplete
        {
            add { AddHandler(RotateCompleteEvent, value); }
            remove { RemoveHandler(RotateCompleteEvent, value); }
        }

        protected internal void OnRotateCompleted(RotateCompletedEventArgs e)
        {
            // Record the angle before raising the event, so bubbling handlers that read Rotate
            // already see the new value.
            this.rotate = e.AngleChange;
            this.RaiseEvent(e);
        }
        #endregion

        /// <summary>
        /// 返回图元变换中心点相对于画布尺寸的比例坐标
        /// </summary>
        /// <returns></returns>
        protected internal Point GetDataPoint()
        {
            Point dataPoint = new Point();
            // Returns (0,0) when the visual parent is not a DiagramCanvas. Example: Width 100,
            // Height 50, origin (0.5,0.5) gives local (50,25); untransformed at Left 200, Top 100
            // that becomes (250,125), and on a 1000x500 canvas the result is (0.25,0.25).
            if (VisualTreeHelper.GetParent(this) is DiagramCanvas diagram)
            {
                // TranslatePoint includes this element's render transforms, so the origin point is
                // taken after scaling, skewing and rotating.
                Point p = this.TranslatePoint(new Point(this.Width * this.RenderTransformOrigin.X, this.Height * this.RenderTransformOrigin.Y), diagram);
                dataPoint.X = p.X / diagram.Width;
                dataPoint.Y = p.Y / diagram.Height;
            }
            return dataPoint;
        }

        /// <summary>
        /// 事件以及模板相关重写
        /// </summary>
        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseDown(e);
            if (VisualTreeHelper.GetParent(this) is DiagramCanvas diagram)
            {
                // Selection is handed to the diagram instead of setting Selected directly, because
                // the diagram owns which item is selected.
                if (this.SelectEnable && !this.Selected)
                {
                    //选中该元素
                    diagram.SelectedItem = this;
                }
                // Clicking a different item ends another item's edit session, and focus moves to
                // the canvas so the old editor stops receiving keys.
                if (diagram.EditManagement.CurrentEditor != null && diagram.EditManagement.CurrentEditor != this)
                {
                    //退出编辑模式，设置编辑器为null
                    diagram.EditManagement.EndEdit();
                    diagram.Focus();        //焦点设置给diagram
                }
            }
        }
        /// <summary>
        /// 双击进入编辑模式
        /// </summary>
        protected override void OnPreviewMouseDoubleClick(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseDoubleClick(e);
            if (VisualTreeHelper.GetParent(this) is DiagramCanvas diagram)
            {
                // Starting an edit goes through EditManagement, which tracks CurrentEditor;
                // focusing this item afterwards lets it take keyboard input.
                if (this.Editable && !this.Editing)
                {
                    diagram.EditManagement.BeginEdit(this);
                    this.Focus();
                }
            }
        }
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            contentBox = Template.FindName("contentViewBox", this) as Viewbox;  //内容容器
            moveThumb = Template.FindName("PART_MoveThumb", this) as MoveThumb;    //移动区域
            // Re-applies SelectEnable here because its change callback may have run before the
            // thumb existed.
            UpdateMoveEnable();
        }

        protected internal virtual void OnSizeCompleted()
        {
            // By default, a finished resize is handled the same way as a finished move.
            OnMoveCompleted();
        }

        /// <summary>
        /// 移动图元结束事件
        /// </summary>
        protected internal virtual void OnMoveCompleted()
        {
        }

        /// <summary>
        /// 更新宽度高度
        /// </summary>
        protected internal virtual void UpdateLayoutLocation()
        {
            // Uses the logical Parent here, unlike the mouse and GetDataPoint code, which use the
            // visual parent.
            if (Parent is DiagramCanvas diagram)
            {
                this.Width = diagram.Width;
                this.Height = diagram.Height;
            }
        }

        /// <summary>
        /// 根据图元的旋转角度调整图元宽度
        /// </summary>
        /// <param name="widthVariable"></param>
        protected void SetWidthWithRotate(double widthVariable)
        {
            double angle = 0;
            // GetRotateTransform adds a zero-angle RotateTransform if none exists, so it never
            // returns null here and has that side effect.
            RotateTransform rotateTransform = this.GetRotateTransform();
            // Only the width delta is rounded to two decimals; SetHeightWithRotate does not round.
            widthVariable = Math.Round(widthVariable, 2);
            //将对角度进行策略
            if (rotateTransform != null)
            {
                angle = rotateTransform.Angle * Math.PI / 180;       //当前旋转的角度
            }
            // A positive widthVariable grows the item and a negative one shrinks it, capped at
            // MinWidth. Example: ActualWidth 100, MinWidth 20, widthVariable -100 gives min(100,
            // 80) = 80, so Width drops to 20; widthVariable 30 gives -30, so Width grows by 30.
            double newWidthVariable = Math.Min(-widthVariable, this.ActualWidth - this.MinWidth);
            // Shift Top and Left by the offset the width change causes under the current rotation;
            // at angle 0, sin is 0 and 1-cos is 0, so the position is unchanged.
            Canvas.SetTop(this, Canvas.GetTop(this) - this.RenderTransformOrigin.X * newWidthVariable * Math.Sin(angle));
            Canvas.SetLeft(this, Canvas.GetLeft(this) + newWidthVariable * this.RenderTransformOrigin.X * (1 - Math.Cos(angle)));
            this.Width -= newWidthVariable;
        }

        /// <summary>
        /// 根据图元的旋转角度调整图元高度
        /// </summary>
        /// <param name="heightVariable"></param>
        protected void SetHeightWithRotate(double heightVariable)
        {
            double angle = 0;
            RotateTransform rotateTransform = this.GetRotateTransform();
            //将对角度进行策略
            if (rotateTransform != null)
            {
                angle = rotateTransform.Angle * Math.PI / 180;       //当前旋转的角度
            }
            // Same clamping as for width: a shrink cannot take ActualHeight below MinHeight, and a
            // positive heightVariable grows the item.
            var a = Math.Min(-heightVariable, this.ActualHeight - this.MinHeight);
            // The offsets use the negated angle and RenderTransformOrigin.Y, mirroring the width
            // case so the item stays put under rotation.
            Canvas.SetTop(this, Canvas.GetTop(this) + this.RenderTransformOrigin.Y * a * (1 - Math.Cos(-angle)));
            Canvas.SetLeft(this, Canvas.GetLeft(this) - a * this.RenderTransformOrigin.Y * Math.Sin(-angle));
            this.Height -= a;
        }

        /// <summary>
        /// 获取ScaleTransform
        /// </summary>
        /// <returns></returns>
        protected internal ScaleTransform GetScaleTransform()
        {
            if (this.RenderTransform is TransformGroup transformGroup)
            {
                // Reuses the first existing ScaleTransform; otherwise appends an identity scale,
                // which applies after any transforms already in the group.
                if (transformGroup.Children.Any(t => t is ScaleTransform))
                    return transformGroup.Children.FirstOrDefault(t => t is ScaleTransform) as ScaleTransform;
                var scaleTransform = new ScaleTransform(1, 1);
                transformGroup.Children.Add(scaleTransform);
                return scaleTransform;
            }
            else
            {
                // When RenderTransform is not a TransformGroup it is replaced, so any standalone
                // transform set earlier is discarded.
                var tfg = new TransformGroup();
                this.RenderTransform = tfg;

                var st = new ScaleTransform();
                tfg.Children.Add(st);

                return st;
            }
        }

        /// <summary>
        /// 设置缩放
        /// </summary>
        /// <param name="scaleX"></param>
        /// <param name="scaleY"></param>
        protected internal void SetScale(double scaleX, double scaleY)
        {
            ScaleTransform scaleTransform = this.GetScaleTransform();
            // GetScaleTransform always returns an instance, so this branch always runs.
            if (scaleTransform != null)
            {
                scaleTransform.ScaleX = scaleX;
                scaleTransform.ScaleY = scaleY;
                // Re-centering is done after setting the factors so scaling stays anchored to the
                // current size and origin.
                UpdateScaleTransformCenter(scaleTransform);

                this.InvalidateMeasure();
            }
        }

        /// <summary>
        /// 获取SkewTransform
        /// </summary>
        /// <returns></returns>
        protected internal SkewTransform GetSkewTransform()
        {
            if (this.RenderTransform is TransformGroup transformGroup)
            {
                if (transformGroup.Children.Any(t => t is SkewTransform))
                    return transformGroup.Children.FirstOrDefault(t => t is SkewTransform) as SkewTransform;
                // Appended at the end of the group, so it applies after transforms added earlier,
                // such as the scale created by the size handler.
                SkewTransform skewTransform = new SkewTransform();
                transformGroup.Children.Add(skewTransform);
                skewTransform.AngleX = 0;
                skewTransform.AngleY = 0;
                return skewTransform;
            }
            else
            {
                var tfg = new TransformGroup();
                RenderTransform = tfg;

                var st = new SkewTransform();
                tfg.Children.Add(st);
                return st;
            }
        }

        /// <summary>
        /// 获取RotateTransform
        /// </summary>
        /// <returns></returns>
        protected internal RotateTransform GetRotateTransform()
        {
            if (this.RenderTransform is TransformGroup transformGroup)
            {
                if (transformGroup.Children.Any(t => t is RotateTransform))
                    return transformGroup.Children.FirstOrDefault(t => t is RotateTransform) as RotateTransform;
                // Added with angle 0 so that merely asking for the rotation does not change how
                // the item is drawn.
                RotateTransform rotateTransform = new RotateTransform();
                transformGroup.Children.Add(rotateTransform);
                rotateTransform.Angle = 0;
                return rotateTransform;
            }
            else
            {
                var tfg = new TransformGroup();
                RenderTransform = tfg;

                var rt = new RotateTransform();
                tfg.Children.Add(rt);
                return rt;
            }
        }

        /// <summary>
        ///设置图元旋转角度
        /// </summary>
        /// <param name="roateAngle"></param>
        protected internal void SetRotate(double roateAngle)
        {
            RotateTransform rotateTransform = this.GetRotateTransform();
            // Sets the absolute angle in degrees; it does not add to the existing one.
            rotateTransform.Angle = roateAngle;
            this.InvalidateMeasure();
        }

        private void UpdateScaleTransformCenter(ScaleTransform scaleTransform)
        {
            // Skipped while Width or Height is NaN (auto size). Example: Width 100, origin X 0.5
            // gives CenterX -50.
            if (!double.IsNaN(Width))
                scaleTransform.CenterX = -Width * RenderTransformOrigin.X;
            if (!double.IsNaN(Height))
                scaleTransform.CenterY = -Height * RenderTransformOrigin.Y;
        }

        private void CanvasItem_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Runs on every size change and creates the scale transform on the first one if
            // needed.
            UpdateScaleTransformCenter(this.GetScaleTransform());
        }

        private void UpdateMoveEnable()
        {
            if (moveThumb != null)
            {
                // Collapsing the thumb when selection is disabled removes the drag area, so the
                // item cannot be moved with the mouse.
                moveThumb.Visibility = SelectEnable ? Visibility.Visible : Visibility.Collapsed;
            }
        }
    }
}
