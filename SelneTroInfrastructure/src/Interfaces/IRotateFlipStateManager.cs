/*
 * Declares operations on a List<MyPoint>: rotation about a centre point by an angle, adding or
 * removing horizontal and vertical flips, a reset, and matching points to a sequence of
 * OperationCmd values.
 */
using System.Collections.Generic;
using SelneTro.Models.Model;

namespace SelneTro.Infrastructure.Interfaces
{
    //运镜编辑状态机
    public interface IRotateFlipStateManager
	{
		//获取最初的状态
		List<MyPoint> GetOrgState();
		void RotateUnWishClock(MyPoint centerMyPoint, double angle, List<MyPoint> listP);
		void AddFlipH(List<MyPoint> listP);
		void SubFlipH(List<MyPoint> listP);
		void AddFlipV(List<MyPoint> listP);
		void SubFlipV(List<MyPoint> listP);
		//重置矩阵状态
		void ToRect(List<MyPoint> listP);
		//匹配出修改矩阵的方式
		IEnumerable<OperationCmd> Match(List<MyPoint> listP);
	}
}
