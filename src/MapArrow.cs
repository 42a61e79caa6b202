/*
 * Draws a curved arrow by sampling a quadratic Bezier curve through three scene points into a
 * LineRenderer. This happens only once, in Start, so later moves of the points are not shown.
 */
using UnityEngine;

public class MapArrow : MonoBehaviour
{
    [SerializeField] Transform pointA = default;
    [SerializeField] Transform pointB = default;
    [SerializeField] Transform pointC = default;
    LineRenderer lineRenderer;

    Vector3[] points;
    const int numOfPoints = 12;
    void Start()
    {
        lineRenderer = GetComponent<LineRenderer>();
        points = new Vector3[numOfPoints];
        CountPoints();
        Debug.Log(points.Length);
        lineRenderer.positionCount = points.Length;
        lineRenderer.SetPositions(points);
    }
    void CountPoints()
    {
        float t = 1f / (numOfPoints - 1);
        for (int i = 0; i < numOfPoints; i++)
        {
            // This is a de Casteljau step; with 12 points t = i/11, so i = 0 gives pointA and i =
            // 11 gives pointC exactly.
            Vector3 ab = Vector3.Lerp(pointA.position, pointB.position, t * i);
            Vector3 bc = Vector3.Lerp(pointB.position, pointC.position, t * i);
            points[i] = Vector3.Lerp(ab, bc, t * i);
        }
    }
}
