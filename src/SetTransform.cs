using UnityEngine;
using FullInspector;
 
public class SetTransform : BaseBehavior
{
    [InspectorCategory("Position")]
    public Vector3 vP;

    [InspectorCategory("Rotation")]
    public Quaternion vR;

    [InspectorCategory("Scale")]
    public Vector3 vS;

	// Use this for initialization
	void Start () 
	{
	
	}
	
	// Update is called once per frame
	void Update () 
	{
	
	}
}
