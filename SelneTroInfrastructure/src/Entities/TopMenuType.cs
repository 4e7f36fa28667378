namespace SelneTro.Infrastructure.Entities
{
    /// <summary>
    /// Where and how a module's menu button shows in the shell.
    /// </summary>
    public enum TopMenuType
    {
        Empty,
        Right,
        Feedback,
        CommonType,
        LeftNavbar,
        Menu,
        ModuleMenu,
        PrimarySystem,
        child,
        CircleImagedMenu
    }
}
