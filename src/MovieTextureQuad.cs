/*
 * Builds a quad mesh on Awake from four public vertex, UV and triangle arrays and assigns it to
 * the MeshFilter that RequireComponent guarantees. The quad spans -1..1 in x and y at z 1.1, and
 * both UV sets cover the whole texture.
 */
using UnityEngine;

[RequireComponent(typeof (MeshRenderer))]
[RequireComponent(typeof (MeshFilter))]
public class MovieTextureQuad : MonoBehaviour {
	
	public Vector3[]	newVertices = new Vector3[] 
	{
		//Close, Top, Left
	    new Vector3(-1,1,1.1f),
		//Close, Top, Right
	    new Vector3(1,1,1.1f),
		
		//Close, Bottom, Left
	    new Vector3(-1,-1,1.1f),
		//Close, Bottom, Right
	    new Vector3(1,-1,1.1f),
	};
	
	
	public Vector2[] newUV = new Vector2[]{
		//Top, Left
		new Vector2(0,1),
		//Top, Right
		new Vector2(1,1),
		
		//Bottom, Left
		new Vector2(0,0),
		//Bottom, Right
		new Vector2(1,0)
	};
	
	public Vector2[]	newUV2 = new Vector2[] 
	{
		//Top, Left
		new Vector2(0,1),
		//Top, Right
		new Vector2(1,1),
		
		//Bottom, Left
		new Vector2(0,0),
		//Bottom, Right
		new Vector2(1,0)
	};
	
	
	/// <summary>
	/// Both triangles wind clockwise as seen from the origin looking along +z, which is the side
	/// Unity renders as front faces.
	/// </summary>
	public int[]			newTriangles = new int[] 
	{
		0, 1, 2,
		2, 1, 3
	};
	
	// Use this for initialization
	void Awake () {
		init();
	}
	
	public void init ()
	{
		//post edit, we need to explicitly call this component
		Mesh mesh = new Mesh();
		GetComponent<MeshFilter>().mesh = mesh;
		mesh.vertices = this.newVertices;
		mesh.uv = 	this.newUV;
		mesh.uv2 = 	this.newUV2;
		// Triangles are assigned last because Unity checks their indices against the vertex count
		// already set.
		mesh.triangles = this.newTriangles;
	}
}
