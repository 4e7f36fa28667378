namespace SelneTro.Models.Model.EnumType
{
    /// <summary>
    /// 平移缩放效果枚举
    /// </summary>
    public enum PanAndZoomEnum : int
    {
        /// <summary>
        /// Values are explicit and dense from 0 to 33; None means no effect and Automatic lets the
        /// effect be chosen.
        /// </summary>
        None = 0,
        Automatic = 1,

        /// <summary>
        /// 左上角向上移动
        /// </summary>
        PanUpAlongTheLeftSide = 2,

        /// <summary>
        /// 上移动
        /// </summary>
        PanUp = 3,

        /// <summary>
        /// 左下角上移
        /// </summary>
        PanDownTheLeftSide = 4,

        /// <summary>
        /// 右上角向上移动
        /// </summary>
        PanUpAlongTheRightSide = 5,

        /// <summary>
        /// 下移动
        /// </summary>
        PanDown = 6,

        /// <summary>
        /// 右下角上移动
        /// </summary>
        PanDownTheRightSide = 7,
        
        /// <summary>
        /// 顶端向左移动
        /// </summary>
        PanAlongTheTop = 8,

        /// <summary>
        /// 右移动
        /// </summary>
        PanRight = 9,

        /// <summary>
        /// 底端向右移动
        /// </summary>
        PanToTheRightAlongTheBottom = 10,

        /// <summary>
        /// 顶端左移动
        /// </summary>
        PanToTheLeftAlongTheTop = 11,

        /// <summary>
        /// 左移动
        /// </summary>
        PanLeft = 12,

        /// <summary>
        /// 底端向左移动
        /// </summary>
        PanToTheLeftAlongTheBottom = 13,

        /// <summary>
        /// 中心放大
        /// </summary>
        MagnificationCenter = 14,

        /// <summary>
        /// 中心放大左旋转
        /// </summary>
        ZoomInOnTheCenterAndRotateToTheLeft = 15,
        /// <summary>
        /// Spelled ZoomIOn; keep the name as is where it is matched by text.
        /// </summary>
        ZoomIOnTheCenterAndRotateToTheRight = 16,

        /// <summary>
        /// 左上角放大
        /// </summary>
        ZooInOnTheUpperLefSide = 17,
        /// <summary>
        /// 17 to 24 zoom in toward a side or corner, going clockwise from upper left.
        /// </summary>
        ZoomInOnTop = 18,
        ZoomInOnTheUpperRightSide = 19,
        ZoomInOnTheRight = 20,
        ZoomInOnTheLowerRightSide = 21,
        ZoomInOnTheBottom = 22,
        ZoomInOnTheLowerLeftSide = 23,
        ZoomInOnTheLeft = 24,

        //中心缩小
        NarrowTheCenter = 25,
        //左上缩小
        ZoomOutFromTheUpperLeft = 26,
        /// <summary>
        /// 25 is the center, then 26 to 33 zoom out from the same eight positions and in the same
        /// order as 17 to 24.
        /// </summary>
        ZoomOutTheTop = 27,
        NarrowTheUpperRightSide = 28,
        ZoomOutOnTheRight = 29,
        ShrinkTheLowerRightSide = 30,
        ShrinkTheBottom = 31,
        NarrowTheLowerLeftSide = 32,
        ZoomOutOnTheLeft = 33,
    }
}
