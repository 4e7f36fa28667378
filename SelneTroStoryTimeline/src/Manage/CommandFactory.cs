namespace SelneTro.StoryTimeline.Manage
{
    using SelneTro.Infrastructure.Interfaces;
    using SelneTro.Models.Interfaces;
    using SelneTro.Common.Base;
    /// <summary>
    /// 命令工厂类
    /// </summary>
    public class CommandFactory : SingletonBase<CommandFactory> {
        /// <summary>
        /// commandManage
        /// </summary>
        private CommandManage manage;

        /// <summary>
        /// Initializes a new instance of the <see cref="CommandFactory"/> class.
        /// </summary>
        public CommandFactory() {

        }

        /// <summary>
        /// Build
        /// </summary>
        /// <param name="clientProxy">clientProxy</param>
        /// <param name="play">play</param>
        public void BuildCommand(ISelneTroClient clientProxy, IPlay play) {
            // Until this runs, every command, seek and completion query below is silently ignored.
            this.manage = new CommandManage(clientProxy, play);
        }

        /// <summary>
        /// 添加命令.
        /// </summary>
        /// <param name="model">model</param>
        public void AddCommand(CommandModel model) {
            if(null != this.manage) {
                // Forwards the model to the command manager built in BuildCommand; nothing is
                // queued here when no manager exists.
                this.manage.AddCommand(model);
            }
        }

        /// <summary>
        /// AddSeek
        /// </summary>
        /// <param name="position">position</param>
        public void AddSeek(int position) {
            if (null != this.manage) {
                this.manage.AddSeek(position);
            }
        }

        /// <summary>
        /// UpdateSeek
        /// </summary>
        /// <param name="position">position</param>
        public void UpdateSeek(int position) {
            if (null != this.manage) {
                this.manage.UpdateSeek(position);
            }
        }

        /// <summary>
        /// RefreshSeek
        /// </summary>
        public void RefreshSeek() {
            if(null != this.manage)
                this.manage.RefreshSeek();
        }

        /// <summary>
        /// 命令是否全部完成
        /// </summary>
        /// <returns>bool</returns>
        public bool IsCommandComplete() {
            // Reports false rather than true before a manager exists.
            bool retCode = false;
            if(null != this.manage) {
                retCode = this.manage.GetCommandComplete();
            }
            return retCode;
        }

    }
}
