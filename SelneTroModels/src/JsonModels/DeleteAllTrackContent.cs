using System;

namespace SelneTro.Models.JsonModels
{
    /// <summary>
    /// 删除所有轨道描述
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    [Serializable]
    public class DeleteAllTrackContent
    {
    }
}
