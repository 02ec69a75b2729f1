/*
 * Holds shared geometry; distanza gives the straight-line distance between two points, as
 * Contorno.perimetro uses per side.
 */
using System;
using System.Drawing;

namespace piece
{
    public static class geo
    {
        /// <summary>Distanza tra due punti.</summary>
        public static double distanza(PointF a, PointF b)
        {
            double dx = a.X - b.X;
            double dy = a.Y - b.Y;
            return Math.Sqrt(dx * dx + dy * dy);
        }
    }
}
