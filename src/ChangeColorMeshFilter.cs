/*
 * Paints every vertex of this object's mesh with one serialized colour, writing the colour array
 * back every frame so a changed color shows at once. Awake takes the MeshFilter's own mesh
 * instance and sizes the array to its vertex count.
 */
using UnityEngine;

[RequireComponent(typeof(MeshFilter))]
public class ChangeColorMeshFilter : MonoBehaviour {

    #region Public Variables

    [SerializeField]
    private Color color = Color.grey;

    #endregion

    #region Private Variables

    private Mesh mesh;
    private Color[] colors;

    #endregion


    #region Methods

    void Awake () {

        var meshFilter = GetComponent<MeshFilter>();
        if (meshFilter != null)
            mesh = meshFilter.mesh;

        if (mesh != null)
            colors = new Color[mesh.vertices.Length];

    }

    void Update () {

        if (mesh == null)
            return;

        for (int i = 0; i < colors.Length; i++) {
            colors[i] = color;
        }
        
        mesh.colors = colors;

    }

    #endregion

}
