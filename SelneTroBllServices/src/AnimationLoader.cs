/*
 * Turns .webm clips into animation MaterialModel objects. LoadMultipleMaterial(folderPath)
 * searches a folder tree and lazily yields each clip that LoadSingleMaterial accepts. For one
 * clip, its properties are read from a sibling .property file, or else probed through
 * SelneTroClient.DefaultContext and saved to that file. A PNG thumbnail is captured at the clip's
 * midpoint unless one is already cached, and then the model is filled. Probing and capturing both
 * send commands built by CommandBuilder.
 */
using SelneTro.Bll.CoreServices;
using SelneTro.Bll.Factoty;
using SelneTro.Bll.Interfaces;
using SelneTro.Common.Base;
using SelneTro.Common.Factory;
using SelneTro.Common.Model;
using SelneTro.Common.Utls;
using SelneTro.Models;
using SelneTro.Models.JsonModels;
using SelneTro.Models.Model;
using SelneTro.Models.Model.EnumType;
using SelneTro.Models.Model.ResourceUpdateModels;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace SelneTro.Bll.Services
{
    public class AnimationLoader : IMaterialLoader
    {
        private string _materialTypeName;

        private ISerializer _serilizer;

        public AnimationLoader()
        {
            _materialTypeName = MaterialType.animation.ToString();
            // The serializer is checked for null at each use, so loading still works without it,
            // but probed properties are then not cached.
            _serilizer = SerializerFactory.GetSerilizer(SerializerProviderType.Json);
        }

        public string MaterialTypeName
        {
            get { return _materialTypeName; }
        }

        public IEnumerable<MaterialModel> LoadMultipleMaterial(string folderPath)
        {
            // Because this is an iterator, this check and the folder creation below run only when
            // enumeration starts, not when the method is called.
            if (!Directory.Exists(folderPath)) yield break; //目录不存在返回空

            // A relative path, so it resolves against the process's current working directory.
            string tempThumPath = @"TempFiles\Thumb";
            if (!Directory.Exists(tempThumPath)) {
                Directory.CreateDirectory(tempThumPath);
            }
       
            //遍历目录下的所有文件
            
            string[] childPaths = Directory.GetFiles(folderPath, "*.webm",SearchOption.AllDirectories);

            if (childPaths.Length == 0) yield break;

            foreach (string childPath in childPaths)
            {
                // Clips that LoadSingleMaterial rejects come back as null and are silently
                // skipped.
                MaterialModel materialModel = LoadSingleMaterial(childPath);
                if (materialModel != null)
                {
                    yield return materialModel;
                }
            }
        }

        public IEnumerable<MaterialModel> LoadMultipleMaterial(List<ClientCategoryFile> clientCates)
        {
            return null;
        }

        public MaterialModel LoadSingleMaterial(string singlePath, ClientCategoryFile clientElem = null)
        {
            //判断文件是否存在
            if (!File.Exists(singlePath)) return null;

            MaterialModel materialModel = new MaterialModel();
            string fileName = System.IO.Path.GetFileNameWithoutExtension(singlePath);

            //属性信息         
            string propFile = Path.Combine(Path.GetDirectoryName(singlePath), fileName + ".property");
            PropertiesInfo properties = null;
            if (File.Exists(propFile))
            {
                if (_serilizer != null)
                    properties = _serilizer.DeSerialize<PropertiesInfo>(propFile);
            }
            else
            {
                // Properties are probed only when no .property file sits beside the clip; the
                // result is then written there so later loads skip the probe. A null result is
                // not serialized, so a failed probe is retried on the next load.
                properties = GetProperties(singlePath);
                if (_serilizer != null && properties != null)
                    _serilizer.Serialize(properties, propFile);
            }
            // Clips whose properties lack video information are rejected, whichever source the
            // properties came from.
            if (properties == null || properties.Video == null)
                return null;
            //缩略图，先判断是否有缓存，没有则生成
            string thumpFile = Path.Combine(PathUtils.ThumbCachePath, fileName + ".png");
            // The cache is keyed by file name alone, so clips with the same name in different
            // folders share one thumbnail.
            if (!File.Exists(thumpFile))
            {
                //截取图片操作
                GetThumb(singlePath, thumpFile, properties.Video.Length / 2);

            }

            // Category is the clip's immediate folder name: for ...\Effects\fire.webm it is
            // "Effects".
            materialModel.Category = Directory.GetParent(singlePath).Name;
            materialModel.DisplayName = fileName;
            materialModel.Duration = properties.Video.Time;
            materialModel.Fps = properties.Video.FrameRate;
            materialModel.FpsLength = properties.Video.Length;
            materialModel.ThumImagePath = thumpFile;
            materialModel.IsDownload = true;
            materialModel.IsAdded = false;
            // If the snapshot did not produce the file, this throws; a loaded GDI+ image keeps its
            // file locked until it is disposed.
            materialModel.ItemImage = Image.FromFile(thumpFile);
            materialModel.PreviewPath = singlePath;
            materialModel._Type = MaterialType.animation;
            materialModel.DisplayName = fileName;
            materialModel.SourceFileAddress = singlePath;
            return materialModel;

        }

        public void ReLoadSingleMaterial(MaterialModel materialModel, string singlePath)
        {
        }

        /// <summary>
        /// Asks the client for the clip's properties as a Video file, and parses the JSON reply. An
        /// empty or null reply yields null.
        /// </summary>
        private PropertiesInfo GetProperties(string file)
        {
            FileType fileType = FileType.Video;
            string command = "";
            Property property = new Property()
            {
                FileName = file,
                FileType = fileType.ToString()
            };
            command = CommandBuilder.BuildCommand(MovieCommand.GetProperty, property);

            string proper = SelneTroClient.DefaultContext.GetProperty(command);
            if (string.IsNullOrEmpty(proper))
                return null;
            return proper.FromJSON<PropertiesInfo>();
        }

        /// <summary>
        /// 截取图片
        /// </summary>
        private void GetThumb(string file, string outFile, int position = 3)
        {
            string command = "";
            if (!string.IsNullOrEmpty(file))
            {
                SnapPicContent picContent = new SnapPicContent()
                {
                    FileName = file,
                    OutFile = outFile,
                    Position = position
                };
                command = CommandBuilder.BuildCommand(MovieCommand.SnapPic, picContent);
                // The snapshot is sent through PlayControl, and no result is read, so the output
                // file's existence is never confirmed here.
                SelneTroClient.DefaultContext.PlayControl(command);
            }
        }



    }
}
