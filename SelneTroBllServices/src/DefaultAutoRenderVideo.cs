/*
 * Helpers for rendering a video template automatically with user material. GetClipContent builds a
 * clip that takes over a template slot, and GetReal pairs the user's items with the template's
 * slots, splitting off the slots that stay unused. DelVideo deletes those surplus template clips
 * by sending a single command through the default client context. It removes each clip's
 * transition first, then its filters, then the clip, and finally the transition of the clip just
 * before the deleted run. The template log m_tp supplies the clips, transitions and filters.
 * m_delTrans collects the transitions queued for deletion, and RemoveTransition drops a single
 * transition from m_tp.
 */
using SelneTro.Bll.CoreServices;
using SelneTro.Bll.Factoty;
using SelneTro.Bll.Interfaces;
using SelneTro.Common;
using SelneTro.Common.Base;
using SelneTro.Common.Log4Net;
using SelneTro.Models;
using SelneTro.Models.Interfaces;
using SelneTro.Models.JsonModels;
using SelneTro.Models.Model;
using SelneTro.Models.Model.ProjectManagementModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelneTro.Bll.Services
{
    /// <summary>
    /// 视频模板自动渲染
    /// </summary>
    public class DefaultAutoRenderVideo : IAutoRenderVideo
    {
        private OperationLog m_log;
        private OperationLog m_tp;


        /// <summary>
        /// Copies every .HTML file in the source file's directory into des, which defaults to the
        /// relative folder TempFiles, and overwrites existing copies. It returns silently when the
        /// source file or its directory is missing or the directory holds no HTML files.
        /// </summary>
        private void CopyFile(string source, string des = "TempFiles")
        {
            if (!System.IO.File.Exists(source))
            {
                return;
            }

            string dir = System.IO.Path.GetDirectoryName(source);
            if (!System.IO.Directory.Exists(dir))
            {
                return;
            }

            string[] files = System.IO.Directory.GetFiles(dir, "*.HTML");
            if (files == null || files.Length == 0)
            {
                return;
            }
            for (int i = 0; i < files.Length; i++)
            {
                string name = System.IO.Path.GetFileName(files[i]);
                System.IO.File.Copy(files[i], System.IO.Path.Combine(des, name), true);
            }

        }

        /// <summary>
        /// Builds a clip that keeps the template clip's ID, index, type and track, so the user
        /// material replaces it in place.
        /// </summary>
        private AddClipContent GetClipContent(MaterialModel data, AddClipContent tpContent)
        {
            string source = data.PreviewPath;
            string mltSevice = "avformat";
            if (data._Type == MaterialType.Text)
            {
                // Text material is loaded from a per-clip XML file whose name is built from the
                // template clip's ID, and it uses the xml service instead of the preview path.
                source = "temp-" + tpContent.ID + ".xml";
                mltSevice = "xml";
            }
            else if (data._Type == MaterialType.MediaMaterial && data.Category == MediaType.Pictures)
            {
                // Pictures use the freeimage service and keep the preview path. All other material
                // uses avformat.
                mltSevice = "freeimage";
            }
            AddClipContent newVideo = new AddClipContent
            {
                ID=tpContent.ID,
                In = "0",
                Out = (data.FpsLength - 1).ToString(),
                Index = tpContent.Index,
                MltService = mltSevice,
                Resource = source,  //使用素材路径
                Title = data.EffectName, //显示名字使用EffectName
                Type = tpContent.Type,
                TrackID = tpContent.TrackID,
            };
            return newVideo;
        }

        /// <summary>
        /// Pairs user items with template slots. With 3 user items and 5 slots, all 3 are used and
        /// slots 3 and 4 go to delsOut. With 7 user items and 5 slots, only the first 5 are used
        /// and nothing is deleted.
        /// </summary>
        private void GetReal<T, K>(out List<T> needsOut, out List<K> delsOut, List<T> userData, List<K> tpData)
        {
            delsOut = new List<K>();
            needsOut = new List<T>();
            if (userData.Count < tpData.Count)
            {
                // In the smaller and equal cases the output is the caller's own list and not a
                // copy.
                needsOut = userData;
                for (int i = needsOut.Count; i < tpData.Count; i++)
                {
                    delsOut.Add(tpData[i]);
                }
            }
            else if (userData.Count > tpData.Count)
            {
                needsOut = userData.Take(tpData.Count).ToList();
            }
            else
            {
                needsOut = userData;
            }

        }

        /// <summary>
        /// Every delete-clip action uses the same clipIndex, so the caller supplies the index at
        /// which each surplus clip will sit when its turn comes.
        /// </summary>
        private void DelVideo(List<AddClipContent> delVideos, int clipIndex)
        {
            List<IAction> actions = new List<IAction>();

            delVideos.ForEach(clip =>
            {
                //先删除转场
                if (!string.IsNullOrEmpty(clip.TransitionId))
                {
                    // A transition action is added only if the ID is still in the template's
                    // transition list.
                    AddTransitionContent delTs = m_tp._transitions.FirstOrDefault(a => a.ID == clip.TransitionId);
                    if (delTs != null)
                    {
                        IAction actInfo = GetDelTranAction(clip);
                        actions.Add(actInfo);
                        m_delTrans.Add(delTs);
                    }
                }

                //再删除特效
                var effactAction = GetDelEffectAction(clip);
                // GetDelEffectAction returns null when no filter lies inside the clip, so the null
                // check is needed before AddRange.
                if (effactAction != null)
                {
                    actions.AddRange(effactAction);
                }

                // 添加删除片段命令
                DeleteClipContent delClip = new DeleteClipContent
                {
                    ClipID = clip.ID,
                    Index = clipIndex,
                    TrackID = clip.TrackID,
                };
                JsonActionBase actClip = new JsonActionBase(MovieCommand.DELETE_CLIP, delClip);
                actions.Add(actClip);
            });

            //重组前一个
            int idx = this.m_tp._videos.IndexOf(delVideos[0]);
            if (idx !=0)
            {
                var before = this.m_tp._videos[idx - 1];
                if (!string.IsNullOrEmpty(before.TransitionId))
                {
                    AddTransitionContent delTs = m_tp._transitions.FirstOrDefault(a => a.ID == before.TransitionId);
                    if (delTs != null)
                    {
                        IAction actInfo = GetDelTranAction(before);
                        actions.Add(actInfo);
                        m_delTrans.Add(delTs);
                    }
                }
            }

            // All transition, filter and clip deletions go out in one command, in the order they
            // were added.
            string json = CommandBuilder.BuildMultActionCommand(actions);
            SelneTroClient.DefaultContext.SendCommand(json);

        }


        private void DelAudio(List<object> delAudio)
        {

        }

        private Tuple<int, int> GetInOutInTrack(AddClipContent sender)
        {
            return ClipHelper.GetInOutInTrack(sender, m_tp._videos);
        }



        /// <summary>
        /// Builds a TRACK_TRANSITION_REMOVE action keyed by the clip's transition ID and track.
        /// </summary>
        private IAction GetDelTranAction(AddClipContent clip)
        {
            DeleteTransitionContent delTs = new DeleteTransitionContent()
            {
                TransitionID = clip.TransitionId,
                TrackID = clip.TrackID
            };
            return new JsonActionBase(MovieCommand.TRACK_TRANSITION_REMOVE, delTs);
        }

        private List<AddTransitionContent> m_delTrans=new List<AddTransitionContent>();
        /// <summary>
        /// Removes one transition from the template log, for example one of those collected in
        /// m_delTrans.
        /// </summary>
        private void RemoveTransition(AddTransitionContent a)
        {
            this.m_tp._transitions.Remove(a);
        }

        /// <summary>
        /// Selects filters that lie entirely within the clip's track span; a filter that reaches
        /// past either end is left alone.
        /// </summary>
        private List<IAction> GetDelEffectAction(AddClipContent clip)
        {
            var inOut = GetInOutInTrack(clip);

            //删除滤镜
            List<AddFilterContent> filters = this.m_tp._filters.Where(n => n.BeginTime >= inOut.Item1 && n.EndTime <= inOut.Item2).ToList();
            if (filters.Count==0)
            {
                return null;
            }
            List<IAction> actions = new List<IAction>();
            filters.ForEach(a =>
            {
                DeleteFilterContent delFil = new DeleteFilterContent
                {
                    TrackID = a.TrackID,
                    Index = -1,
                    FilterID =a.ID
                };
                // Each delete uses Index -1 and identifies the filter by its ID and track.
                actions.Add(new JsonActionBase(MovieCommand.DELETE_FILTER, delFil));
            });
            return actions;
        }

        private IAction GetDelSplitAction(TrackVideo clip)
        {
            var filters = clip.FilterContent;
            return null;
        }
    }
}
