/*
 * Forwards command text to an ISelneTroClient and logs every attempt, with SendContentSync running
 * the same send on a thread-pool task.
 */
using SelneTro.Bll.Interfaces;
using SelneTro.Common.Base;
using SelneTro.Common.Log4Net;
using SelneTro.Infrastructure.Interfaces;
using System;
using System.Threading.Tasks;

namespace SelneTro.Bll.Services
{
    public class DefaultTransmitter : ICommunication
    {
        private ISelneTroClient m_clientProxy = null;
        private ILog m_loger;

        public DefaultTransmitter(ISelneTroClient clientProxy, ILog loger)
        {
            m_clientProxy = clientProxy;
            m_loger = loger;
        }

        /// <summary>
        /// 发送内容
        /// </summary>
        /// <param name="content"></param>
        public void SendContent(string content)
        {
            // A missing client only logs a warning and the content is dropped.
            if (m_clientProxy == null)
            {
                Log(LogType.WARN, "Communication layer object is null");
                return;
            }

            // SendCommand's result picks the message text, but both outcomes are logged at SUCC
            // level, a failure with the content prefixed.
            if (!m_clientProxy.SendCommand(content))
            {
                Log(LogType.SUCC, "Send naming execution failed：" + content);
            }
            else
            {
                Log(LogType.SUCC, content);
            }

            return;
        }

        /// <summary>
        /// Wraps SendContent in Task.Run; awaiting it completes once the send and its logging have
        /// finished.
        /// </summary>
        public async Task SendContentSync(string content)
        {
            await Task.Run(() =>
            {
                SendContent(content);
            });
        }

        //保存日志
        private void Log(LogType logType, string content, Exception ex = null)
        {
            if (m_loger == null)
                return;

            m_loger.Log(logType, content, ex);
        }
    }
}
