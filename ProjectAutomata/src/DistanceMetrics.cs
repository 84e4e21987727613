/*
 * Computes the squared and plain Euclidean distance between two integer grid points; the plain
 * form is the square root of the squared one.
 */
using UnityEngine;

namespace ProjectAutomata {
public static class DistanceMetrics {
  public static float EuclideanSquared(Int2 p1, Int2 p2) {
    int deltaX = p1.x - p2.x;
    int deltaY = p1.y - p2.y;

    return deltaX * deltaX + deltaY * deltaY;
  }

  public static float Euclidean(Int2 p1, Int2 p2) {
    return Mathf.Sqrt(EuclideanSquared(p1, p2));
  }
}
}
