/*
 * Base repository that turns one JSON material configuration into UI category trees and material
 * models. ResolveConfig must run first: it loads the file into ConfigContent, sorts top-level
 * categories and elements by SortOrder, and lets subclasses read config-level Extra data. Until
 * ConfigContent is set, the category and material adapters and GetMaterialById return empty lists
 * or null. Each material passes through a fixed chain of category lookup, model construction with
 * a thumbnail check, the overridable Extra step and the overridable resource step; subclasses
 * customise it through the virtual hooks. A separate flag records whether the downloaded resources
 * of this type are complete.
 */
using SelneTro.ElementsManager.Entities;
using SelneTro.Common.Utls;
using SelneTro.Common.Log4Net;
using SelneTro.Common.Base;
using SelneTro.Models;
using SelneTro.Models.CustomerListBoxModel;
using SelneTro.Models.Interfaces;
using SelneTro.Models.Model.ResourceUpdateModels;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SelneTro.ElementsManager
{
    /// <summary>
    /// 素材仓库
    /// </summary>
    public abstract class ElementRepository
    {
        /// <summary>
        /// LoadTrending uses this logger with ?., so there a null logger only silences logging.
        /// </summary>
        protected ILog m_logger;

        /// <summary>
        /// 实现类型
        /// </summary>
        public abstract MaterialType Type { get; }

        /// <summary>
        /// 素材的配置数据
        /// </summary>
        public ConfigContentEntity ConfigContent { get; private set; }

        /// <summary>
        /// ConfigID and ConfigVersion fall back to Guid.Empty and an empty string when no
        /// configuration is loaded, so neither returns null.
        /// </summary>
        public Guid ConfigID
        {
            get { return ConfigContent?.ID ?? Guid.Empty; }
        }

        public string ConfigVersion
        {
            get { return ConfigContent?.Version ?? string.Empty; }
        }

        /// <summary>
        /// 配置预览图下载地址（云端）
        /// </summary>
        public string ConfigPreviewIcons_Url
        {
            // Unlike ConfigID and ConfigVersion, this has no fallback and stays null until a
            // configuration has loaded.
            get { return ConfigContent?.Preview_Icons; }
        }

        /// <summary>
        /// 下载资源是否完整
        /// </summary>
        private bool isResourceComplete = true;

        public ElementRepository(ILog in_logger)
        {
            m_logger = in_logger;
        }

        /// <summary>
        /// 解析配置
        /// </summary>
        public void ResolveConfig(string configPath)
        {
            // A blank path throws here. LoadTrending, by contrast, only logs and returns null.
            if (string.IsNullOrWhiteSpace(configPath))
            {
                throw new ArgumentNullException(nameof(configPath));
            }
            if (!File.Exists(configPath))
            {
                throw new FileNotFoundException();
            }
            // Json.NET returns null for an empty file, which is why ConfigContent is checked
            // before sorting. Invalid JSON throws after the file is deleted and leaves
            // ConfigContent null.
            DeserializationConfig(configPath);
            if (ConfigContent != null)
            {
                SortConfigContent(ConfigContent);
                // ProcessingConfigExtra runs only after sorting and only when Extra has entries,
                // so overrides see ordered lists.
                if (ConfigContent.Extra.Count > 0)
                {
                    ProcessingConfigExtra();
                }
            }
        }


 
        /// <summary>
        /// 加载热点数据
        /// </summary>
        public MaterialTrending LoadTrending(string configPath,string materialType,string category=null)
        {
            if (string.IsNullOrWhiteSpace(configPath))
            {
                m_logger?.Log(LogType.E, "LoadTrending Trending Config file IsNullOrWhiteSpace.", null);
                return null;
            }
            if (!File.Exists(configPath))
            {
                m_logger?.Log(LogType.E, "LoadTrending Trending Config file not Exists." + configPath, null);
               
                return null;
            }
            var tre = DeserializationConfig<ConfigTrendingEntity>(configPath);
            // Returns the first entry whose MaterialType text equals materialType. Example:
            // "Audio" with a null or blank category matches the first Audio entry of any category,
            // while category "Pop" also requires Category == "Pop".
            return tre.Materials.FirstOrDefault(m =>
            {
                if (string.IsNullOrWhiteSpace(category))
                {
                    return m.MaterialType.ToString() == materialType;
                }
                return m.MaterialType.ToString() == materialType && m.Category==category;
            });
        }

        /// <summary>
        /// 复制素材列表中指定Id的素材模型,将生成的新素材添加到目标列表
        /// </summary>
        /// <returns>新增素材列表</returns>
        public List<MaterialModel> CopyMaterialsByIds(List<MaterialModel> materials, IEnumerable<string> ids)
        {
            // Ids with no matching model are skipped, and a repeated id yields one copy per
            // occurrence, in the order of ids. This method does not modify the materials list.
            var newItems = new List<MaterialModel>();
            foreach (var id in ids)
            {
                // If several models share an ID, the first one is copied.
                var materialModel = materials.FirstOrDefault(m => m.ID == id);
                if (materialModel is null)
                {
                    continue;
                }
                var newModel = materialModel.DeepCopy<MaterialModel>();
                newItems.Add(newModel);
            }
            return newItems;
        }

        /// <summary>
        /// 素材排序(分类素材按照顺序排列、同一分类中的素材按照顺序排列)
        /// </summary>
        private void SortConfigContent(ConfigContentEntity configContent)
        {
            //素材类别排序
            if (configContent.Categories.Count > 1)
            {
                // Only the top level is sorted here; LoadCategoryChildren orders child categories
                // later. List.Sort is not stable, so entries with equal SortOrder may lose their
                // file order.
                configContent.Categories.Sort((a, b) => a.SortOrder.CompareTo(b.SortOrder));
            }
            //素材排序
            if (configContent.Elements.Count > 1)
            {
                configContent.Elements.Sort((a, b) => a.SortOrder.CompareTo(b.SortOrder));
            }
        }

        /// <summary>
        /// 分类信息适配
        /// </summary>
        public virtual List<ICategory> MaterialCategoryAdapter()
        {
            var materialCategories = new List<ICategory>();
            if (ConfigContent != null && ConfigContent.Categories.Count > 0)
            {
                // ConvertToCategory replaces null Elements and Children lists on each entity it
                // visits, so this call also changes ConfigContent. A category with a blank name is
                // dropped together with its whole subtree.
                ConfigContent.Categories.ForEach(t =>
                {
                    var category = ConvertToCategory(t);
                    if (category != null)
                    {
                        category.Children = LoadCategoryChildren(t);
                        materialCategories.Add(category);
                    }
                });
            }

            return materialCategories;
        }

        /// <summary>
        /// 素材信息适配
        /// 素材基础信息解析加载
        /// </summary>
        public List<MaterialModel> MaterialModelAdapter()
        {
            var materialModels = new List<MaterialModel>();
            if (ConfigContent != null && ConfigContent.Elements.Count > 0)
            {
                // Disabled elements are skipped. ResolveMaterialBase gives null when the element
                // is in no category, has no thumbnail file or has a blank name, and
                // ProcessingElementExtra can reject the model. The result of
                // ResolveMaterialResource is not checked, so a model whose resource fails to
                // resolve is still returned.
                ConfigContent.Elements.ForEach(t =>
                {
                    if (t.Enable)
                    {
                        // 素材详情解决
                        var materialModel = ResolveMaterialBase(t);
                        if (materialModel != null)
                        {
                            if (ProcessingElementExtra(t, materialModel))
                            {
                                ResolveMaterialResource(materialModel);
                                materialModels.Add(materialModel);
                            }
                        }

                    }
                });
            }
            return materialModels;
        }

        /// <summary>
        /// 通过素材ID精确查询素材信息（素材ID应该是唯一）
        /// </summary>
        public virtual MaterialModel GetMaterialById(string Id)
        {
            if (ConfigContent == null || ConfigContent.Elements.Count <= 0)
                return null;
            // Matching uses Guid.ToString(), which gives the lowercase hyphenated form, so an Id
            // in upper case or with braces finds nothing. Disabled elements count as absent.
            var element = ConfigContent.Elements.FirstOrDefault(t => t.ID.ToString() == Id && t.Enable);
            if (element == null)
                return null;
            // No category lookup is done here, so the model gets an empty Category and
            // CategoryPathName. It is returned even when ProcessingElementExtra rejects it.
            var material = CreateMaterial(element, string.Empty);
            if (material != null && ProcessingElementExtra(element, material))
                ResolveMaterialResource(material);
            return material;
        }

        /// <summary>
        /// 解析素材资源
        /// </summary>
        public virtual bool ResolveMaterialResource(MaterialModel materialModel)
        {
            // The default hook performs no resource check and reports success. Subclasses override
            // it to locate or parse the material file.
            return true;
        }

        /// <summary>
        /// 加载素材效果
        /// </summary>
        public virtual bool LoadEffect(MaterialModel materialModel)
        {
            return true;
        }

        /// <summary>
        /// 设置下载资源状态（当前类型下所有素材文件是否有效）
        /// </summary>
        /// <param name="downloadResource">下载资源成功</param>
        public void SetDownloadResourceState(bool downloadResource)
        {
            // One flag for the whole repository, starting as true; these two methods only store it
            // and read it back.
            isResourceComplete = downloadResource;
        }

        /// <summary>
        /// 获取当前类型资源状态 
        /// </summary>
        public bool GetDownloadResourceState()
        {
            return isResourceComplete;
        }

        #region Protected

        /// <summary>
        /// 素材基础信息解决
        /// </summary>
        protected virtual MaterialModel ResolveMaterialBase(ElementEntity elementEntity)
        {
            // The category tree is searched depth-first. An element listed in no category gives
            // null and is left out of the adapter result.
            var category = GetCategoryElements(ConfigContent.Categories, elementEntity.ID, out var CategoryPathName);
            if (category == null)
            {
                return null;
            }
            // Category gets the name of the innermost category holding the element, while
            // CategoryPathName carries the full dotted path.
            var categoryName = category.ToString().Trim();
            return CreateMaterial(elementEntity, categoryName, CategoryPathName);
        }
        protected ElementCategoryEntity GetCategoryElements(List<ElementCategoryEntity> categorys, Guid elementId, out string categoryPath)
        {
            // Set first so the out value is an empty string on every path that finds nothing.
            categoryPath = "";
            if (categorys == null || categorys.Count <= 0)
            {
                return null;
            }
            ElementCategoryEntity category = null;
            foreach (var item in categorys)
            {
                // Elements may still be null here, since ConvertToCategory replaces null lists
                // only for the categories it has already visited.
                if (item.Elements != null && item.Elements.Contains(elementId))
                {
                    category = item;
                    categoryPath = item.ToString().Trim();
                    break;
                }
                else if (item.Children != null && item.Children.Any())
                {
                    // Children are searched only when this category does not list the element
                    // directly. The first match ends the whole search.
                    category = GetCategoryElements(item.Children, elementId, out var _subPath);
                    if (category != null)
                    {
                        // Example: an element inside Pop under Music yields the path Music.Pop,
                        // and the returned category is Pop.
                        categoryPath = item.ToString().Trim() + "." + _subPath;
                        break;
                    }
                }
            };
            return category;
        }

        /// <summary>
        /// 构建素材
        /// </summary>
        private MaterialModel CreateMaterial(ElementEntity elementEntity, string category, string categoryPathName = "")
        {
            // For local elements ParseImage lists the directory, and a Local_File folder that does
            // not exist yields a null path.
            string materialPath = ParseResourcePath(elementEntity);
            string imagePath = this.ParseImage(elementEntity);
            // File.Exists is false for a null path, so a local element with no png or jpg, or with
            // no folder, produces no material.
            if (!File.Exists(imagePath))
            {
                return null;
            }

            if (string.IsNullOrWhiteSpace(categoryPathName))
            {
                // Without a dotted path, as in GetMaterialById, the path name falls back to the
                // category name.
                categoryPathName = category;
            }

            // Models built here are always marked as system and not added, and they carry this
            // repository's Type.
            var materialModel = new MaterialModel(elementEntity.ID)
            {
                Category = category,
                CategoryPathName=categoryPathName,
                DisplayName = elementEntity.ToString(),
                SortIndex = elementEntity.SortOrder,
                ThumImagePath = imagePath,
                IsAdded = false,
                _Type = Type,
                IsDownload = ElementUtl.IsDownloadOfElement(materialPath),
                IsSystem = true,
                MaterialPath = materialPath,
                MaterialDownLoadUrl = elementEntity.File_Url,
                IsNew = elementEntity.IsNewElement,
                IconPreviewUrl = elementEntity.Preview_Url,
                FileHashCode = elementEntity.File_MD5,
                EffectType = elementEntity.EffectType
            };

            // The download state mirrors IsDownload: Completed when it is true, otherwise None.
            materialModel.DnldState = materialModel.IsDownload ? DownloadStates.Completed : DownloadStates.None;

            // The blank-name check runs after construction, so ParseResourcePath and ParseImage
            // have already run for an element rejected here.
            if (string.IsNullOrWhiteSpace(materialModel.DisplayName))
            {
                return null;
            }

            return materialModel;
        }
        /// <summary>
        /// 反序列化素材配置数据
        /// </summary>
        protected virtual void DeserializationConfig(string configPath)
        {
            try
            {
                // Cleared first so that a failed parse leaves no configuration from an earlier
                // call.
                ConfigContent = null;
                using (StreamReader _StrReader = File.OpenText(configPath))
                {
                    JsonSerializer _Serializer = new JsonSerializer();
                    ConfigContent = (ConfigContentEntity)_Serializer.Deserialize(_StrReader, typeof(ConfigContentEntity));
                }
            }
            catch (Exception ex)
            {
                // 删除错误数据
                if (File.Exists(configPath))
                    File.Delete(configPath);
                // The file has already been deleted, so a later ResolveConfig on the same path
                // throws FileNotFoundException. The parse error is kept as the InnerException.
                throw new Exception("JsonSerializer error：" + configPath, ex);
            }

        }

        /// <summary>
        /// 反序列化配置文件
        /// </summary>
        protected virtual T DeserializationConfig<T>(string configPath)
        {
            // Unlike the non-generic overload, parse errors propagate unchanged and the file is
            // kept.
            T config = default(T);
            using (StreamReader _StrReader = File.OpenText(configPath))
            {
                JsonSerializer _Serializer = new JsonSerializer();
                config = (T)_Serializer.Deserialize(_StrReader, typeof(T));
            }
            return config;
        }

        /// <summary>
        /// 处理配置文件中Extra字段
        /// </summary>
        protected virtual void ProcessingConfigExtra()
        {

        }

        /// <summary>
        /// 处理素材文件中Extra字段
        /// </summary>
        protected virtual bool ProcessingElementExtra(ElementEntity element, MaterialModel materialModel)
        {
            // The default accepts any non-null model. Overrides decide whether the element's Extra
            // data makes the material usable.
            return materialModel != null;
        }

        protected virtual string ParseImage(ElementEntity elementEntity)
        {
            if (elementEntity.IsLocalElement)
            {
                // Leading separators are stripped because Path.Combine returns its second argument
                // alone when that argument is rooted, which would drop AppPath.
                string localFile = elementEntity.Local_File.TrimStart(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
                if (!Directory.Exists(Path.Combine(PathUtils.AppPath, localFile)))
                    return null;
                // Takes the first file ending in .png or .jpg, compared in lower case. GetFiles
                // does not guarantee an order, so with several images any one may be picked, and a
                // folder with none yields null.
                return Directory.GetFiles(Path.Combine(PathUtils.AppPath, localFile)).FirstOrDefault(t => t.ToLower().EndsWith(".png") || t.ToLower().EndsWith(".jpg"));
            }
            // A remote thumbnail is expected at LocalConfigsPath\images\{ID}.png, and
            // CreateMaterial drops the element if that file is absent.
            return Path.Combine(PathUtils.LocalConfigsPath, "images", $"{elementEntity.ID}{".png"}");
        }

        protected string ParseResourcePath(ElementEntity elementEntity)
        {
            if (elementEntity.IsLocalElement)
            {
                string localFile = elementEntity.Local_File.TrimStart(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
               
                // A local resource resolves to a folder under the application directory and a
                // remote one to LocalConfigsPath\{ID}. This becomes the MaterialPath that
                // subclasses build file names from.
                return Path.Combine(PathUtils.AppPath, localFile);
            }
            return Path.Combine(PathUtils.LocalConfigsPath, $"{elementEntity.ID}");
        }

        /// <summary>
        /// 加载子分类
        /// </summary>
        /// <param name="parentCategory"></param>
        /// <returns></returns>
        private List<ICategory> LoadCategoryChildren(ElementCategoryEntity parentCategory)
        {
            var materialCategories = new List<ICategory>();
            if (parentCategory.Children == null || parentCategory.Children.Count <= 0)
            {
                return materialCategories;
            }

            // The recursion follows the entity tree as given, with no depth limit.
            foreach (var item in parentCategory.Children)
            {
                var category = ConvertToCategory(item);
                if (category != null)
                {
                    // A child records only its direct parent's trimmed name, not the full path.
                    category.ParentCategoryName = parentCategory.ToString().Trim();
                    category.Children = LoadCategoryChildren(item);
                    materialCategories.Add(category);
                }
            }

            // OrderBy is stable, so children with equal SortOrder keep their file order, unlike
            // the top-level categories sorted with List.Sort.
            return materialCategories.OrderBy(t => t.SortOrder).ToList();
        }

        private ICategory ConvertToCategory(ElementCategoryEntity t)
        {
            var categoryName = t.ToString();
            if (string.IsNullOrWhiteSpace(categoryName))
            {
                return null;
            }
            categoryName = categoryName.Trim();
            ///防止Elements为null
            if (t.Elements == null)
                t.Elements = new List<Guid>();
            ///防止Children为null
            if (t.Children == null)
                t.Children = new List<ElementCategoryEntity>();
            // The count covers only elements listed directly on this category, not those in its
            // children. Default goes to the constructor and is set again through the initializer.
            return new MaterialModelCategory(categoryName, t.Default, t.SortOrder, t.Icon, t.Elements.Count, t.IsNew)
            {
                Default=t.Default
            };
        }
        #endregion
    }
}
