/*
 * Lets the common merge workflow handle this material kind by creating separate online and offline
 * repositories of a single class.
 */
using SelneTro.Common.Factory;
using SelneTro.Common.Model;
using SelneTro.Common.Base;
using SelneTro.Models.Interfaces;

namespace SelneTro.ElementsManager.MergeElement
{
    public class TransitionMergeService : MergeService
    {
        public TransitionMergeService(ILog in_logger, string m_strConfigAppPath) : base(m_strConfigAppPath)
        {
            onlineRepository = new TransitionElementRepository(in_logger);
            offlineRepository = new TransitionElementRepository(in_logger);
        }
    }
}
