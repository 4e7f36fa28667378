namespace SelneTro.StoryTimeline.UndoRedo
{
    /// <summary>
    /// 撤销重做执行命令
    /// </summary>
    public interface IExecuteCommand
    {
        // 执行
        void Execute();
        // 回退
        void UnExecute();
    }
}
