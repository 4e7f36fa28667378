namespace SelneTro.Infrastructure.Interfaces
{
    /// <summary>
    /// Permission checks and access changes on paths the app writes.
    /// </summary>
    public interface ISecurityRole
    {
        //判断当前是否是管理员模式启动
        bool IsAdministrator();

        /// <summary>
        /// 设置目录的权限
        /// </summary>
        /// <param name="dirPath"></param>
        void SetDirectorySecurity(string dirPath);

        /// <summary>
        /// 设置目录的权限
        /// </summary>
        /// <param name="dirPath"></param>
        void SetFileSecurity(string filePath);

    }
}
