/*
 * Holds two enums with explicit values: OperateCommand runs 0 to 6 and UserOperateLogType runs 0
 * to 13, ending in a Chinese-named member. Because each value is written out, reordering members
 * keeps their numbers.
 */
namespace SelneTro.Models.Model
{
    public enum OperateCommand
    {
        Add = 0,
        Del = 1,
        Import = 2,
        AddText = 3,
        Enter = 4,
        ImportMaterial = 5,
        ImportSourceMaterial = 6,
    }

    public enum UserOperateLogType
    {
        Text = 0,
        Effect = 1,
        PanAndZoom = 2,
        Transition = 3,
        Animation = 4,
        Mode = 5,
        Music = 6,
        ImportUserSourceMeteria = 7,
        AddUserSourceMeteria = 8,
        UserOperate = 9,
        AddToTimeLine = 10,
        MeterialUse = 11,
        OceApplication = 12,
        动画字幕 = 13,
    }
}
