using SelneTro.Models.Interfaces;

namespace SelneTro.StoryTimeline.Project
{
	/// <summary>
	/// Lifecycle of a project: create it, open it from operator data, or save it.
	/// </summary>
	interface IProject
	{
		/// <summary>
		/// 创建工程
		/// </summary>
		void New();

		/// <summary>
		/// 从文件加载
		/// </summary>
		/// <param name="data"></param>
		void Open(IOperatorData data);

		/// <summary>
		/// 保存
		/// </summary>
		void Save();
	}
}
