/*
 * Keeps one LineRenderer as a growing plot that static methods reach through the Instance set in
 * Awake; Draw appends one scaled point and Clear empties the line.
 */
using System.Collections.Generic;
using UnityEngine;

public class Graph : MonoBehaviour
{
    /// <summary>
    /// Drops the z of the line's world position.
    /// </summary>
    public Vector2 GetLinePosition => line.transform.position;

    [SerializeField]
    private LineRenderer line;

    public static Graph Instance;

    private void Awake()
    {
        Instance = this;
    }

    public static void Clear()
    {
        Instance.line.positionCount = 0;
        Instance.line.SetPositions(new Vector3[0]);
    }

    /// <summary>
    /// Copies the current points out, appends (bottom / bottomScale, left / leftScale, 0) and
    /// writes them all back; for example, Draw(4, 2, 2, 1) adds (2, 2, 0).
    /// </summary>
    public static void Draw(float bottom, float left, float bottomScale = 1f, float leftScale = 1f)
    {
        Vector3[] previousFill = new Vector3[Instance.line.positionCount];
        Instance.line.GetPositions(previousFill);

        List<Vector3> newFill = new List<Vector3>(previousFill);

        newFill.Add(new Vector3(bottom / bottomScale, left / leftScale, 0));

        Instance.line.positionCount = newFill.Count;
        Instance.line.SetPositions(newFill.ToArray());
    }

    float left, bottom;
    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Space))
        {
            // Post-increment plots the old values, so successive presses add (0,0), (1,1), (2,2)
            // and so on.
            Draw(bottom++, left++);
        }
    }
}
