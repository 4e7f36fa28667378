/*
 * Precomputes where four named corner points of a square around the origin end up under each of
 * sixteen commands, then finds commands by result. The constructor pairs each angle 0, 90, 180 or
 * 270 with both flip flags. For each pairing it rotates the coordinates, then applies optional
 * horizontal and vertical flips that only exchange names between corners, and stores the mutated
 * list under its command. Match compares a caller's list against these stored results.
 */
using SelneTro.Infrastructure.Interfaces;
using SelneTro.Models.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelneTro.Bll.Services
{
    public class RotateFlipStateManager : IRotateFlipStateManager
    {
        /// <summary>
        /// Each value keeps GetOrgState's order A, B, C, D, so index i in every list is the same
        /// starting point, moved and renamed.
        /// </summary>
        private Dictionary<OperationCmd, List<MyPoint>> OptResult = new Dictionary<OperationCmd, List<MyPoint>>();

        public RotateFlipStateManager()
        {
            FxAll(GetCmd());
        }

        /// <summary>
        /// Yields 16 commands, four flip combinations per angle, all distinct, so the Add in FxOne
        /// never meets a duplicate key.
        /// </summary>
        private List<OperationCmd> GetCmd()
        {
            var angle = new List<short> { 0, 90, 180, 270 };
            var list = new List<OperationCmd>();
            foreach (var item in angle)
            {
                var opt1 = new OperationCmd { Angle = item, FlipH = 0, FlipV = 0 };
                var opt2 = new OperationCmd { Angle = item, FlipH = 0, FlipV = 1 };
                var opt3 = new OperationCmd { Angle = item, FlipH = 1, FlipV = 0 };
                var opt4 = new OperationCmd { Angle = item, FlipH = 1, FlipV = 1 };
                list.Add(opt1);
                list.Add(opt2);
                list.Add(opt3);
                list.Add(opt4);
            }

            return list;
        }

        /// <summary>
        /// Builds new point objects on every call; rotation and flips mutate points in place, so
        /// shared objects would corrupt results already stored.
        /// </summary>
        public List<MyPoint> GetOrgState()
        {
            var A = new MyPoint(-1, -1,spcType: "A");
            var B = new MyPoint(1, -1,spcType: "B");
            var C = new MyPoint(1, 1,spcType: "C");
            var D = new MyPoint(-1, 1,spcType: "D");
            return new List<MyPoint>{ A, B, C, D};
        }

        private void FxAll(List<OperationCmd> opts)
        {
            foreach (var opt in opts)
            {
                List<MyPoint> lstP = GetOrgState();
                FxOne(opt, lstP);
            }
        }

        private void FxOne(OperationCmd optionCmd, List<MyPoint> listP)
        {
            // Rotation runs first, so the flips pick their corners from the rotated coordinates.
            RotateUnWishClock(new MyPoint(0, 0, spcType: "center"), optionCmd.Angle, listP);
            if (optionCmd.FlipH == 1)
            {
                AddFlipH(listP);
            }
            if (optionCmd.FlipV == 1)
            {
                AddFlipV(listP);
            }
            OptResult.Add(optionCmd, listP);
        }

        private MyPoint RotateOnePointUnWishClock(MyPoint centerMyPoint, MyPoint p, double angle)
        {
            var arc = angle * System.Math.PI / 180.0;
            // Cos and Sin are truncated to int, exact only for multiples of 90 degrees, where
            // residues like cos 90 ≈ 6e-17 truncate to 0; for A(-1,-1) at 90, x = -1*0 - (-1)*1 =
            // 1 and y = -1*1 + -1*0 = -1, giving (1,-1).
            var x = (sbyte)((p.X - centerMyPoint.X) * (int)System.Math.Cos(arc) - (p.Y - centerMyPoint.Y) * (int)System.Math.Sin(arc) + centerMyPoint.X);
            var y = (sbyte)((p.X - centerMyPoint.X) * (int)System.Math.Sin(arc) + (p.Y - centerMyPoint.Y) * (int)System.Math.Cos(arc) + centerMyPoint.Y);
            // The point passed in is changed in place and also returned.
            p.X = x;
            p.Y = y;
            return p;
        }

        public void RotateUnWishClock(MyPoint centerMyPoint, double angle, List<MyPoint> listP)
        {
            for (int i = 0; i < listP.Count; i++)
            {
                RotateOnePointUnWishClock(centerMyPoint, listP[i], angle);
            }
        }

        /// <summary>
        /// Finds the corners by extreme X and Y and exchanges Name values left with right, leaving
        /// coordinates untouched; at angle 0 the names at (-1,1) and (1,1) swap, as do those at
        /// (-1,-1) and (1,-1). The points must form an axis-aligned rectangle, since a corner with
        /// no point comes back null before Swap reads it.
        /// </summary>
        public void AddFlipH(List<MyPoint> listP)
        {
            var maxX = listP.Max(p => p.X);
            var maxY = listP.Max(p => p.Y);
            var minX = listP.Min(p => p.X);
            var minY = listP.Min(p => p.Y);

            var rightTop = listP.Where(n => n.X == maxX && n.Y == maxY).FirstOrDefault();
            var rightBot = listP.Where(n => n.X == maxX && n.Y == minY).FirstOrDefault();

            var leftTop = listP.Where(n => n.X == minX && n.Y == maxY).FirstOrDefault();
            var leftBot = listP.Where(n => n.X == minX && n.Y == minY).FirstOrDefault();

            //水平互换
            Swap(leftTop, rightTop);
            Swap(leftBot, rightBot);
        }

        /// <summary>
        /// Exchanges only Name; X and Y stay with each object.
        /// </summary>
        private void Swap(MyPoint p1, MyPoint p2)
        {
            string temp = p1.Name;
            p1.Name = p2.Name;
            p2.Name = temp;
        }

        /// <summary>
        /// Name exchange is symmetric, so this does the same swaps as AddFlipH and undoes it on the
        /// same list.
        /// </summary>
        public void SubFlipH(List<MyPoint> listP)
        {
            var maxX = listP.Max(p => p.X);
            var maxY = listP.Max(p => p.Y);
            var minX = listP.Min(p => p.X);
            var minY = listP.Min(p => p.Y);

            var rightTop = listP.Where(n => n.X == maxX && n.Y == maxY).FirstOrDefault();
            var rightBot = listP.Where(n => n.X == maxX && n.Y == minY).FirstOrDefault();

            var leftTop = listP.Where(n => n.X == minX && n.Y == maxY).FirstOrDefault();
            var leftBot = listP.Where(n => n.X == minX && n.Y == minY).FirstOrDefault();

            //水平互换
            Swap(rightTop, leftTop);
            Swap(rightBot, leftBot);
        }

        /// <summary>
        /// Like AddFlipH, but exchanges top and bottom names on each side.
        /// </summary>
        public void AddFlipV(List<MyPoint> listP)
        {
            var maxX = listP.Max(p => p.X);
            var maxY = listP.Max(p => p.Y);
            var minX = listP.Min(p => p.X);
            var minY = listP.Min(p => p.Y);

            var rightTop = listP.Where(n => n.X == maxX && n.Y == maxY).FirstOrDefault();
            var rightBot = listP.Where(n => n.X == maxX && n.Y == minY).FirstOrDefault();

            var leftTop = listP.Where(n => n.X == minX && n.Y == maxY).FirstOrDefault();
            var leftBot = listP.Where(n => n.X == minX && n.Y == minY).FirstOrDefault();

            //互换
            Swap(leftTop, leftBot);
            Swap(rightTop, rightBot);
        }

        /// <summary>
        /// Performs the same swaps as AddFlipV, so a second call restores the names.
        /// </summary>
        public void SubFlipV(List<MyPoint> listP)
        {
            var maxX = listP.Max(p => p.X);
            var maxY = listP.Max(p => p.Y);
            var minX = listP.Min(p => p.X);
            var minY = listP.Min(p => p.Y);

            var rightTop = listP.Where(n => n.X == maxX && n.Y == maxY).FirstOrDefault();
            var rightBot = listP.Where(n => n.X == maxX && n.Y == minY).FirstOrDefault();

            var leftTop = listP.Where(n => n.X == minX && n.Y == maxY).FirstOrDefault();
            var leftBot = listP.Where(n => n.X == minX && n.Y == minY).FirstOrDefault();

            //互换
            Swap(leftTop, leftBot);
            Swap(rightTop, rightBot);
        }

        /// <summary>
        /// Prints the corners to the console as a rough box with larger Y on top; null or empty
        /// input prints nothing, otherwise all four corners must be present because ToString is
        /// called on each lookup's first match.
        /// </summary>
        public void ToRect(List<MyPoint> listP)
        {
            if(listP==null || listP.Count== 0)
            {
                return;
            }
            var maxX = listP.Max(p => p.X);
            var minX = listP.Min(p => p.X);
            var maxY = listP.Max(p => p.Y);
            var minY = listP.Min(p => p.Y);
            var leftTop = listP.Where(n => n.X == minX && n.Y == maxY);
            var leftBot = listP.Where(n => n.X == minX && n.Y == minY);

            var rightTop = listP.Where(n => n.X == maxX && n.Y == maxY);
            var rightBot = listP.Where(n => n.X == maxX && n.Y == minY);

            Console.Write(leftTop.FirstOrDefault().ToString());
            Console.Write("-----------------");
            Console.WriteLine(rightTop.FirstOrDefault().ToString());
            Console.Write("|");
            Console.Write("                      ");
            Console.WriteLine("|");
            Console.Write(leftBot.FirstOrDefault().ToString());
            Console.Write("---------------");
            Console.WriteLine(rightBot.FirstOrDefault().ToString());
            Console.WriteLine("");
        }

        /// <summary>
        /// Compares the first four elements position by position with MyPoint.Equals, so listP
        /// needs at least four points in GetOrgState's order. The query is lazy and rereads
        /// OptResult on each enumeration, yielding every command whose stored result compares
        /// equal.
        /// </summary>
        public IEnumerable<OperationCmd> Match(List<MyPoint> listP)
        {
            return OptResult.Where(n => n.Value[0].Equals(listP[0]) && n.Value[1].Equals(listP[1]) && n.Value[2].Equals(listP[2]) && n.Value[3].Equals(listP[3])).Select(n => n.Key);
        }
    }
}
