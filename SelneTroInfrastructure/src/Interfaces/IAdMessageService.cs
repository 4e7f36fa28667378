using SelneTro.Models.WebConfig;

namespace SelneTro.Infrastructure.Interfaces
{
    /// <summary>
    /// Source of a message loaded from the configuration at AdConfigUrl.
    /// </summary>
    public interface IAdMessageService
    {
        /// <summary>
        /// 配置文件路径
        /// </summary>
        string AdConfigUrl { get; }

        /// <summary>
        /// Holds the message data available after LoadMessage.
        /// </summary>
        AdMessageInfo AdMessage { get; }

        /// <summary>
        /// 初始化消息
        /// </summary>
        void LoadMessage();

        /// <summary>
        /// 获取消息
        /// </summary>
        /// <param name="siteType"></param>
        /// <returns></returns>
        string GetAdMessage();
    }
}
