/*
 * Adapts the shared merge workflow to this material kind by creating one online and one offline
 * repository of the same class.
 */
using SelneTro.Common.Factory;
using SelneTro.Common.Model;
using SelneTro.Common.Base;
using SelneTro.Models.Interfaces;

namespace SelneTro.ElementsManager.MergeElement
{
    class TemplateMergeService : MergeService
    {
        public TemplateMergeService(ILog in_logger, string m_strConfigAppPath) : base(m_strConfigAppPath)
        {
            onlineRepository = new TemplateElementRepository(in_logger);
            offlineRepository = new TemplateElementRepository(in_logger);
        }
    }
}
