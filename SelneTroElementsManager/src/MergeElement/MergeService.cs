/*
 * Merges material categories and material lists from an online and an offline repository into a
 * single result for one material kind; subclasses only have to create the two repositories.
 * LoadConfig must be called first to fill whichever repository is chosen. LoadMaterials then
 * unites the two category trees by name, joins the material lists with online items first, adds a
 * "Trending" child category per top-level category from a trending config file, and finally
 * reorders materials to follow the category tree while recomputing category counts. Preview icon
 * address, config content, download state and resource resolution come from the online repository
 * only.
 */
using SelneTro.Common.Factory;
using SelneTro.Common.Model;
using SelneTro.Common.Utls;
using SelneTro.ElementsManager.Entities;
using SelneTro.Models;
using SelneTro.Models.CustomerListBoxModel;
using SelneTro.Models.Interfaces;
using SelneTro.Models.Model.ResourceUpdateModels;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SelneTro.ElementsManager.MergeElement
{
    public abstract class MergeService
    {
        /// <summary>
        /// Both fields are assigned by subclass constructors; every method here dereferences them
        /// without checks.
        /// </summary>
        protected ElementRepository onlineRepository;
        protected ElementRepository offlineRepository;

        protected string configAppPath;

        public MergeService(string configAppPath)
        {
            this.configAppPath = configAppPath;
        }

        /// <summary>
        /// Returns the merged category tree and the materials ordered to match it. Trending items
        /// are extra entries placed at the front of the list before the final reordering.
        /// </summary>
        public virtual Tuple<List<ICategory>, List<MaterialModel>> LoadMaterials(ResourceTypes resourceTypes)
        {
            var materialCategorys = LoadCategorys(resourceTypes);

            var materials = LoadElements(resourceTypes);

            // Trending data is read only through the online repository, using its Type name and
            // each top-level category name as lookup keys.
            var repository = onlineRepository;

            var trendingJsonPath = Path.Combine(PathUtils.LocalConfigsPath, "config_trending.json");

            foreach (var category in materialCategorys)
            {
                var trendingCategory = category.Children.FirstOrDefault(c => c.CategoryName == "Trending");
                // A category that already has a "Trending" child is left alone, so no second one
                // is added.
                if (trendingCategory == null)
                {
                    var material = repository.LoadTrending(trendingJsonPath, repository.Type.ToString(), category.CategoryName);
                    if (material != null)
                    {
                        // Only ids that exist in the merged material list make it into the
                        // trending set; when none match, no Trending category is created.
                        var materialTrendings = repository.CopyMaterialsByIds(materials, material.Trending.Select(t => t.ToString()));
                        if (materialTrendings.Any())
                        {
                            trendingCategory = new MaterialModelCategory("Trending", 0, materialTrendings.Count);
                            trendingCategory.ParentCategoryName = category.CategoryName;
                            // When the config gives no index, Trending becomes the first child.
                            var insertIndex = material.InsertCategoryIndex ?? 0;
                            category.Children.Insert(insertIndex, trendingCategory);
                            if (material.NoneId.HasValue)
                            {
                                var materialNone = GetMaterialById(material.NoneId.Value.ToString());
                                if (materialNone != null)
                                {
                                    // The "none" material is found via GetMaterialById (offline
                                    // first, then online) and gets sort index 9999. It is appended
                                    // after the category was built with the earlier count, but
                                    // MaterialSortByCategory later recomputes that count.
                                    materialNone.SortIndex = 9999;
                                    materialTrendings.Add(materialNone);
                                }
                            }
                            // Giving every trending item the Trending path name is what lets
                            // MaterialSortByCategory match them to the new child category.
                            materialTrendings.ForEach(c => { c.Category = trendingCategory.CategoryName; c.CategoryPathName = trendingCategory.PathName; });
                            materials.InsertRange(0, materialTrendings);
                        }
                    }
                }
            }

            return LoadMaterialComplete(materialCategorys, materials);
        }

        /// <summary>
        /// A blank path throws ArgumentNullException and a missing file throws
        /// FileNotFoundException; otherwise isOnline selects the repository that parses the file.
        /// </summary>
        public virtual void LoadConfig(string configPath, bool isOnline)
        {
            if (string.IsNullOrWhiteSpace(configPath))
                throw new ArgumentNullException("configPath");

            if (!File.Exists(configPath))
                throw new FileNotFoundException();

            if (isOnline)
            {
                onlineRepository.ResolveConfig(configPath);
            }
            else
            {
                offlineRepository.ResolveConfig(configPath);
            }
        }

        /// <summary>
        /// Only the online repository receives the download flag.
        /// </summary>
        public virtual void SetDownloadResourceState(bool downloadResource)
        {
            onlineRepository.SetDownloadResourceState(downloadResource);
        }

        public string ConfigPreviewIcons_Url
        {
            get
            {
                return onlineRepository.ConfigPreviewIcons_Url;
            }
        }

        public ConfigContentEntity ConfigContent
        {
            get
            {
                return onlineRepository.ConfigContent;
            }
        }

        /// <summary>
        /// Builds the category tree from both repositories, letting online entries win on name
        /// clashes through UnionCategorys.
        /// </summary>
        protected virtual List<ICategory> LoadCategorys(ResourceTypes materialType)
        {
            var local_categorys = offlineRepository.MaterialCategoryAdapter();

            var online_categorys = onlineRepository.MaterialCategoryAdapter();

            return UnionCategorys(local_categorys, online_categorys);
        }

        /// <summary>
        /// The result is the online list with the offline materials appended, so online items come
        /// first; duplicates across the two are kept.
        /// </summary>
        protected virtual List<MaterialModel> LoadElements(ResourceTypes materialType)
        {
            var local_elements = offlineRepository.MaterialModelAdapter();

            var online_elements = onlineRepository.MaterialModelAdapter();

            online_elements.AddRange(local_elements);

            return online_elements;
        }

        /// <summary>
        /// Recursively merges two category trees by CategoryName. The result starts with every
        /// online category; a local category with no online namesake is added, otherwise its
        /// children are merged into the online one's. Example: online A(SortOrder 2), B(1) and
        /// local B, C(0) give C, B, A, with B holding both sets of children. Children lists must be
        /// non-null because they are iterated.
        /// </summary>
        protected List<ICategory> UnionCategorys(List<ICategory> local_categorys, List<ICategory> online_categorys)
        {
            var uionCategorys = new List<ICategory>();
            uionCategorys.AddRange(online_categorys);
            foreach (ICategory localCategoryItem in local_categorys)
            {
                // With duplicate online names, only the first match receives the local children.
                var onlineCategoryItem = online_categorys.FirstOrDefault(o => o.CategoryName == localCategoryItem.CategoryName);
                if (onlineCategoryItem == null)
                {
                    onlineCategoryItem = localCategoryItem;
                    uionCategorys.Add(localCategoryItem);
                }
                // When the local category was just added, it is merged with itself, which only
                // re-sorts its children.
                onlineCategoryItem.Children = UnionCategorys(localCategoryItem.Children, onlineCategoryItem.Children);
            }

            // OrderBy is stable, so categories with equal SortOrder keep the online-first order.
            return uionCategorys.OrderBy(t => t.SortOrder).ToList();
        }

        /// <summary>
        /// Offline takes precedence; null is returned when neither repository knows the id.
        /// </summary>
        protected virtual MaterialModel GetMaterialById(string Id)
        {
            var materialModel = offlineRepository.GetMaterialById(Id);
            if (materialModel != null)
            {
                return materialModel;
            }

            materialModel = onlineRepository.GetMaterialById(Id);

            return materialModel;
        }

        public virtual bool ResolveMaterialResource(MaterialModel materialModel)
        {
            return onlineRepository.ResolveMaterialResource(materialModel);
        }

        private Tuple<List<ICategory>, List<MaterialModel>> LoadMaterialComplete(List<ICategory> categories, List<MaterialModel> materials)
        {
            var materialSortList = MaterialSortByCategory(categories, materials);

            return new Tuple<List<ICategory>, List<MaterialModel>>(categories, materialSortList);
        }

        /// <summary>
        /// Walks only two levels: top-level categories and their direct children. Materials are
        /// gathered in tree order by exact CategoryPathName match, so a material that matches no
        /// child is left out of the result. Each child's Count is set to its match count; a
        /// parent's Count sums its children, skipping Trending because those items are duplicates.
        /// Example: Trending 3, Basic 5, Fancy 2 gives the parent 7.
        /// </summary>
        protected List<MaterialModel> MaterialSortByCategory(List<ICategory> categories, List<MaterialModel> materials)
        {
            List<MaterialModel> materialSortList = new List<MaterialModel>();
            foreach (var categoryItem in categories)
            {
                // Resetting first keeps repeated calls from piling up counts.
                categoryItem.Count = 0;
                foreach (var categoryItemChild in categoryItem.Children)
                {
                    var datalist = materials.Where(m => m.CategoryPathName == categoryItemChild.PathName).ToList();
                    datalist.ForEach(t => materialSortList.Add(t));
                    categoryItemChild.Count = datalist.Count;

                    if (categoryItemChild.CategoryName != "Trending")
                    {
                        categoryItem.Count += categoryItemChild.Count;
                    }
                }
            }
            return materialSortList;
        }
    }
}
