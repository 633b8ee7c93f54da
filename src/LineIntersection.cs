using UnityEngine;

public static class LineIntersection {

	// Does segment p1-p2 cross segment q1-q2? If so, intersection is set to the crossing point.
	// Parallel (and collinear) segments do not cross.
	public static bool DoIntersect(Vector2 p1, Vector2 p2, Vector2 q1, Vector2 q2, ref Vector2 intersection) {
		float rX = p2.x - p1.x;
		float rY = p2.y - p1.y;
		float sX = q2.x - q1.x;
		float sY = q2.y - q1.y;
		float denominator = rX * sY - rY * sX;
		if (denominator == 0) {
			return false;
		}
		float qpX = q1.x - p1.x;
		float qpY = q1.y - p1.y;
		float t = (qpX * sY - qpY * sX) / denominator;
		float u = (qpX * rY - qpY * rX) / denominator;
		if (t < 0 || t > 1 || u < 0 || u > 1) {
			return false;
		}
		intersection = new Vector2(p1.x + t * rX, p1.y + t * rY);
		return true;
	}
}
