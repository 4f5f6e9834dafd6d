// Stand-ins for two renderer libraries: the vector-line library (VectorLine, LineType) and the
// multi-mesh baker behind Grid.carsMultiMeshBaker. Nothing is drawn; each keeps what it was given.
using System.Collections.Generic;
using UnityEngine;

public enum LineType { Continuous, Discrete }

public class VectorLine
{
    /// <summary>The lines drawn and not destroyed yet.</summary>
    public static readonly List<VectorLine> drawnLines = new List<VectorLine>();
    public static Camera camera;
    public readonly string name;
    public readonly Vector3[] points;

    public VectorLine(string name, Vector3[] points, Material material, float width, LineType lineType)
    {
        this.name = name;
        this.points = points;
    }

    public static void SetCamera(Camera cam, bool orthographic) { camera = cam; }
    public void Draw() { if (!drawnLines.Contains(this)) drawnLines.Add(this); }

    public static void Destroy(ref VectorLine line)
    {
        drawnLines.Remove(line);
        line = null;
    }
}

public class MultiMeshBaker : MonoBehaviour
{
    /// <summary>The objects whose renderers are in the combined mesh, as of the last Apply.</summary>
    public readonly List<GameObject> baked = new List<GameObject>();
    readonly List<GameObject> toAdd = new List<GameObject>(), toDelete = new List<GameObject>();

    public bool AddDeleteGameObjects(GameObject[] add, GameObject[] delete)
    {
        if (null != add) toAdd.AddRange(add);
        if (null != delete) toDelete.AddRange(delete);
        return true;
    }

    public void Apply()
    {
        baked.RemoveAll(toDelete.Contains);
        baked.AddRange(toAdd);
        toAdd.Clear();
        toDelete.Clear();
    }
}
