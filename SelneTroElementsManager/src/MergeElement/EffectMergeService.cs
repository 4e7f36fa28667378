/*
 * Connects the shared merge workflow to this material kind through an online and an offline
 * repository of the same class. Unlike the base service, loading configuration quietly does
 * nothing when the file is absent.
 */
using SelneTro.Common.Factory;
using SelneTro.Common.Model;
using SelneTro.Common.Base;
using SelneTro.Models.Interfaces;
using System;
using System.IO;

namespace SelneTro.ElementsManager.MergeElement
{
    public class EffectMergeService : MergeService
    {
        public EffectMergeService(ILog in_logger, string m_strConfigAppPath) : base(m_strConfigAppPath)
        {
            onlineRepository = new EffectElementRepository(in_logger);
            offlineRepository = new EffectElementRepository(in_logger);
        }
        public override void LoadConfig(string configPath, bool isOnline)
        {
            if (string.IsNullOrWhiteSpace(configPath))
                throw new ArgumentNullException("configPath");

            // The base LoadConfig throws FileNotFoundException here; this version returns instead,
            // so the chosen repository keeps whatever configuration it had. A blank path still
            // throws.
            if (!File.Exists(configPath))
                return;

            if (isOnline)
            {
                onlineRepository.ResolveConfig(configPath);
            }
            else
            {
                offlineRepository.ResolveConfig(configPath);
            }
        }
    }
}
