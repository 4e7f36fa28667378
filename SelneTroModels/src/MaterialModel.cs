/*
 * Plain serializable data for one library item. Every instance gets a fresh GUID string as its ID
 * unless a Guid is supplied. XmlSerializer writes every public read/write property except the
 * three marked XmlIgnore: the effect parameter dictionary, the catalogue entry and the in-memory
 * image. XmlSerializer cannot handle a dictionary at all. After an XML round trip these three come
 * back null and have to be filled again from other data. The numeric and flag properties default
 * to zero and false when their elements are absent.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using SelneTro.Models.Model.EnumType;
using SelneTro.Models.Model.ResourceUpdateModels;

namespace SelneTro.Models
{
    /// <summary>
    /// One library item (media file, transition, effect, text, animation, music): what the loaders
    /// build, the lists show and the timeline keeps as a clip's RawModel.
    /// </summary>
    [Serializable]
    public class MaterialModel
    {
        public MaterialModel()
        {
            // XmlSerializer calls this constructor and then sets properties from the XML. A saved
            // ID therefore replaces the fresh GUID, and an item without an ID element keeps the
            // new one.
            this.ID = Guid.NewGuid().ToString();
        }

        public MaterialModel(Guid id)
        {
            // Uses Guid's default format, 32 hex digits with hyphens, the same form as the
            // parameterless constructor, so IDs from both compare alike as strings.
            this.ID = id.ToString();
        }

        public string ID { get; set; }
        public string Category { get; set; }
        public string CategoryPathName { get; set; }
        public string DisplayName { get; set; }
        public string ThumImagePath { get; set; }
        public string MaterialPath { get; set; }
        public string MaterialDownLoadUrl { get; set; }
        public string IconPreviewUrl { get; set; }
        public string FileHashCode { get; set; }
        public string SourceFileAddress { get; set; }
        public string PreviewPath { get; set; }
        public string Duration { get; set; }
        public string EffectName { get; set; }
        public string TextVideoPath { get; set; }
        public string PlayUrl { get; set; }
        public string EditUrl { get; set; }
        public string FullScreenUrl { get; set; }
        public string TextType { get; set; }
        public string BarFile { get; set; }
        public string TransitionType { get; set; }
        public string FileFormat { get; set; }
        public string FileName { get; set; }
        public string Paths { get; set; }

        public int SortIndex { get; set; }
        public int FpsLength { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public int ThumbPosition { get; set; }
        public int In { get; set; }
        public double FileSize { get; set; }
        public double Fps { get; set; }
        public double FrameRate { get; set; }

        public bool IsAdded { get; set; }
        public bool IsDownload { get; set; }
        public bool IsSystem { get; set; }
        public bool IsNew { get; set; }
        public bool IsSelected { get; set; }
        public bool IsNotFound { get; set; }
        public bool Loop { get; set; }

        public MaterialType _Type { get; set; }
        public DownloadStates DnldState { get; set; }
        public EffectType EffectType { get; set; }
        public VideoEffectType VideoEffectType { get; set; }

        /// <summary>
        /// Effect parameters read from the element's xml.
        /// </summary>
        [XmlIgnore]
        public Dictionary<string, string> EffectJson { get; set; }

        /// <summary>
        /// The catalogue entry the item was built from.
        /// </summary>
        [XmlIgnore]
        public ClientCategoryFile ElementModel { get; set; }

        /// <summary>
        /// An abstract Image cannot be created by XmlSerializer, so it is skipped and comes back
        /// null after loading.
        /// </summary>
        [XmlIgnore]
        public System.Drawing.Image ItemImage { get; set; }
    }
}
