/*
 * Fits the common merge base to this material kind by giving it two distinct repositories of the
 * same class, online and offline.
 */
using SelneTro.Common.Factory;
using SelneTro.Common.Model;
using SelneTro.Common.Base;
using SelneTro.Models.Interfaces;


namespace SelneTro.ElementsManager.MergeElement
{
    class AudioMergeService : MergeService
    {
        public AudioMergeService(ILog in_logger, string m_strConfigAppPath) : base(m_strConfigAppPath)
        {
            onlineRepository = new AudioElementRepository(in_logger);
            offlineRepository = new AudioElementRepository(in_logger);
        }
    }
}
