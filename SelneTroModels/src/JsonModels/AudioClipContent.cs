/*
 * Groups an audio clip with its transition, its effects and a volume. SeparationAudioClipContent
 * also records the ID and ClipIn of the clip the audio came from. Neither type has a data
 * contract.
 */
using SelneTro.Models.Interfaces;
using System;
using System.Collections.Generic;

namespace SelneTro.Models.JsonModels
{
    [Serializable]
    public class AudioClipContent
    {
        public AddClipContent ClipData { get; set; }

        public AddTransitionContent TranContent { get; set; }

        public List<AddFilterContent> Effects { get; set; }

        public int AudioVolume { get; set; }

        public AudioClipContent()
        {
            // Only Effects is created; ClipData and TranContent stay null until set.
            Effects = new List<AddFilterContent>();
        }
    }
    /// <summary>
    /// 剥离出来的音频内容片段
    /// </summary>
    [Serializable]
    public class SeparationAudioClipContent:AudioClipContent
    {
        /// <summary>
        /// 被剥离的clip的ID
        /// </summary>
        public string RelationClipContentID { get; set; }

        /// <summary>
        /// 被剥离的clip在轨道上的索引
        /// </summary>
        public int ClipIn { get; set; }
    }
}
