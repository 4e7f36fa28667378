/*
 * Template repository that only sets its material type to Template. Loading, sorting, category
 * lookup and model building all use the base class defaults.
 */
using SelneTro.Common.Utls;
using SelneTro.Common.Base;
using SelneTro.Models;

namespace SelneTro.ElementsManager
{
    /// <summary>
    /// 模板素材仓库
    /// </summary>
    [System.Obsolete("请使用 SelneTro.ElementsManager.Repositories.TemplateMaterialRepository")]
    public class TemplateElementRepository : ElementRepository
    {
        /// <summary>
        /// 实现类型
        /// </summary>
        public override MaterialType Type => MaterialType.Template;

        public TemplateElementRepository(ILog in_logger) : base(in_logger)
        {

        }

    }
}
