using System;
using System.Collections.Generic;

namespace SelneTro.Models.Model.ResourceUpdateModels
{
    /// <summary>
    /// A node of the online resource catalogue (category or element).
    /// </summary>
    [Serializable]
    public class Category
    {
        public string Id { get; set; }
        public string ParentId { get; set; }
        public string Title { get; set; }
        public bool IsEndCategory { get; set; }
        /// <summary>
        /// Shipped with the program rather than downloaded.
        /// </summary>
        public bool IsOldResource { get; set; }
        public string RelativePath { get; set; }
        public string DownloadUrl { get; set; }
        public ResourceTypes CateType { get; set; }
        public int DisplayOrder { get; set; }
    }

    /// <summary>
    /// A catalogue node as the server lists it.
    /// </summary>
    [Serializable]
    public class CategoryFile : Category
    {
        public List<CategoryFile> Childs { get; set; } = new List<CategoryFile>();
    }

    /// <summary>
    /// A catalogue node with where this machine keeps it and how far its download got.
    /// </summary>
    [Serializable]
    public class ClientCategory : Category
    {
        public string CatePath { get; set; }
        public string ElemStorePath { get; set; }
        public string SurfaceStorePath { get; set; }
        public DownloadStates SurfaceDnldState { get; set; }
        public bool IsDownloaded { get; set; }
    }

    [Serializable]
    public class ClientCategoryFile : ClientCategory
    {
        public List<ClientCategoryFile> Childs { get; set; } = new List<ClientCategoryFile>();
    }

    /// <summary>
    /// Whether a resource module has its data, and the catalogue elements it shows.
    /// </summary>
    public class ResourceModuleLoadState
    {
        public ResourceTypes ResourceType { get; set; }
        public bool IsModuleDataInitialized { get; set; }
        public List<ClientCategoryFile> SurfaceElems { get; set; }
    }
}
