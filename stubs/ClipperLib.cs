// Stand-in for the ClipperLib polygon clipping library (Angus Johnson's Clipper, C# version, namespace
// ClipperLib) as MapView.cs uses it to cut building outlines to hexes. It is a thin layer over the NuGet
// package Clipper2 (Clipper2Lib), which does the clipping. Only the members src/ calls.
using System;
using System.Collections.Generic;
using Clipper2Lib;

namespace ClipperLib {
	public enum PolyType { ptSubject, ptClip }

	public enum ClipType { ctIntersection }

	// A point with integer coordinates; callers scale their floats up before building it.
	public struct IntPoint {
		public long X;
		public long Y;

		public IntPoint(double x, double y) {
			X = (long)Math.Round(x);
			Y = (long)Math.Round(y);
		}
	}

	public class Clipper {
		private readonly Clipper64 clipper = new Clipper64();

		public bool AddPath(List<IntPoint> path, PolyType polyType, bool closed) {
			Path64 p = new Path64(path.Count);
			foreach (IntPoint ip in path) {
				p.Add(new Point64(ip.X, ip.Y));
			}
			if (polyType == PolyType.ptSubject) {
				if (closed) {
					clipper.AddSubject(p);
				} else {
					clipper.AddOpenSubject(p);
				}
			} else {
				if (!closed) {
					return false; // an open path can only be a subject
				}
				clipper.AddClip(p);
			}
			return true;
		}

		// Fills solution with the closed result polygons (even-odd fill, as the caller gives no fill type).
		public bool Execute(ClipType clipType, List<List<IntPoint>> solution) {
			Paths64 closed = new Paths64();
			Paths64 open = new Paths64();
			bool result = clipper.Execute(ToClipper2(clipType), FillRule.EvenOdd, closed, open);
			solution.Clear();
			foreach (Path64 p in closed) {
				List<IntPoint> path = new List<IntPoint>(p.Count);
				foreach (Point64 pt in p) {
					path.Add(new IntPoint(pt.X, pt.Y));
				}
				solution.Add(path);
			}
			return result;
		}

		private static Clipper2Lib.ClipType ToClipper2(ClipType clipType) {
			switch (clipType) {
				case ClipType.ctIntersection: return Clipper2Lib.ClipType.Intersection;
			}
			throw new ArgumentException("Unknown clip type " + clipType);
		}
	}
}
