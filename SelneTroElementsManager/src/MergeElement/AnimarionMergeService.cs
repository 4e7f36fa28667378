/*
 * Binds the shared merge logic to one material kind by giving it two separate repositories of one
 * class, for online and offline data.
 */
using SelneTro.Common.Factory;
using SelneTro.Common.Model;
using SelneTro.Common.Base;
using SelneTro.Models.Interfaces;

namespace SelneTro.ElementsManager.MergeElement
{
    class AnimarionMergeService : MergeService
    {
        public AnimarionMergeService(ILog in_logger, string m_strConfigAppPath) : base(m_strConfigAppPath)
        {
            onlineRepository = new AnimarionElementRepository(in_logger);
            offlineRepository = new AnimarionElementRepository(in_logger);
        }
    }
}
