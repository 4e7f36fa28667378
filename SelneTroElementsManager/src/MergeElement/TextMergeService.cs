/*
 * Connects the shared merge workflow to text materials; both online and offline repositories share
 * the same file-operation service, which they use to read video properties.
 */
using SelneTro.Common.Factory;
using SelneTro.Common.Model;
using SelneTro.Infrastructure.Interfaces;
using SelneTro.Common.Base;


namespace SelneTro.ElementsManager.MergeElement
{
    class TextMergeService : MergeService
    {
        public TextMergeService(IFileOpration in_fileOpration, ILog in_logger, string m_strConfigAppPath) : base(m_strConfigAppPath)
        {
            onlineRepository = new TextElementRepository(in_logger, in_fileOpration);
            offlineRepository = new TextElementRepository(in_logger, in_fileOpration);
        }
    }
}
