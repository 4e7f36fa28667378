using SelneTro.Models;
using SelneTro.Models.Model;

namespace SelneTro.Infrastructure.Interfaces
{
    /// <summary>
    /// Usage logging. Each call returns whether the entry was recorded.
    /// </summary>
    public interface IUserOperateData
    {
        /// <summary>
        /// 获取手动操作操作的日志
        /// </summary>
        /// <param name="logType">操作日志类型:上传素材，导出视频，素材搜索</param>
        /// <param name="sourceMaterialName">当前执行操作的素材名称，以‘;’分隔</param>
        /// <param name="operateCommand">日志对应命令</param>
        /// <param name="remarks">备注信息</param>
        bool MeterialOperate(UserOperateLogType logType, string sourceMaterialName, OperateCommand operateCommand, string remarks);

        /// <summary>
        /// 获取素材操作的日志
        /// </summary>
        /// <param name="logType">操作日志类型:导入/导出素材本地路径，增加/删除素材</param>
        /// <param name="name">素材名称</param>
        /// <param name="format">格式</param>
        /// <param name="size">素材尺寸</param>
        /// <param name="resolvingPower">素材分辨率</param>
        /// <param name="totalTime">素材总时间</param>
        /// <param name="remarks">备注信息</param>
        /// <param name="model">素材模型</param>
        bool SourceMateriaOperate(OperateCommand operateCommand, string name, string format, string size, string resolvingPower, int totalTime, string remarks,
            MaterialModel model);

        /// <summary>
        /// 获取自动记录用户操作的日志
        /// </summary>
        /// <param name="Info">具体操作内容</param>
        /// <param name="remark">备注信息(异常操作的原因和其它可能影响功能的因素)</param>
        /// <param name="isWrite">是否立即写入文件</param>
        bool GeneralOperate(string Info, string remark, bool isWrite = false);

        /// <summary>
        /// 上传文件
        /// </summary>
        void UpFile();

        /// <summary>
        /// Records the session end time.
        /// </summary>
        bool UpdateEndTime();

        void UploadCrashFile();

        /// <summary>
        /// Clears the buffered command entries.
        /// </summary>
        void ClearCommandList();
    }
}
