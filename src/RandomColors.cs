/*
 * The first instance to wake spawns items clones of its own object at random positions and scales.
 * Each instance then recolours its mesh every 0.5 to 2 seconds with a vertical gradient between
 * two random colours.
 */
using UnityEngine;

public class RandomColors : MonoBehaviour
{

	public int items = 100;
	private static bool isSpawned;
	private Mesh mesh;
	private Vector3[] vertices;
	private Color[] colors;
	private Color c1;
	private Color c2;
	private float timer;

	void Awake()
	{
		mesh = gameObject.GetComponent<MeshFilter>().mesh;
		vertices = mesh.vertices;
		colors = new Color[vertices.Length];
		if (!isSpawned)
		{
			// Set before cloning because each clone's Awake runs during Instantiate and must see
			// the flag to avoid spawning again.
			isSpawned = true;
			Vector3 position = Vector3.zero;
			Vector3 scale = Vector3.one;
			for (int i = 0; i < items; i++)
			{
				position.x = Random.Range(-10f, 10f);
				position.y = Random.Range(-10f, 10f);
				position.z = Random.Range(-10f, -5f);
				scale.x = Random.Range(0.5f, 1.5f);
				scale.y = Random.Range(0.5f, 1.5f);
				GameObject o = (GameObject)Instantiate(gameObject, position, Quaternion.identity);
				o.transform.localScale = scale;
			}
		}
	}

	void Update()
	{
		timer -= Time.deltaTime;
		if (timer < 0f)
		{
			timer = Random.Range(0.5f, 2f);
			UpdateColors();
		}
	}

	private void UpdateColors()
	{
		GenerateNewColors();
		for (int i = 0; i < this.vertices.Length; i++)
		{
			// Vertex y is the blend factor, clamped by Lerp, so y of 0 or below gives c1 and y of
			// 1 or above gives c2.
			this.colors[i] = Color.Lerp(this.c1, this.c2, this.vertices[i].y);
		}
		mesh.colors = colors;
	}

	private void GenerateNewColors()
	{
		this.c1 = new Color(Random.Range(0f, 1f), Random.Range(0f, 1f), Random.Range(0f, 1f));
		this.c2 = new Color(Random.Range(0f, 1f), Random.Range(0f, 1f), Random.Range(0f, 1f));
	}

}
