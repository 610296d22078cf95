/*
 * Every LateUpdate, publishes the attached point light's position and colour as the global shader
 * vectors _LightPosSize and _LightColor; other light types publish nothing.
 */
using UnityEngine;

[RequireComponent(typeof(Light))]
public class BelderoUberLight : MonoBehaviour
{
	// Components
	private Light _light;
	
    void Start()
    {
        _light = GetComponent< Light >();
    }

    void LateUpdate()
    {
		if ( ! _light )
			return;

		if ( _light.type != LightType.Point )
			return;

		Vector4	lightPosSize = _light.transform.position;
		// Stores the inverse squared range; a range of 5 gives 0.04.
		lightPosSize.w = 1.0f / ( _light.range * _light.range );

		Vector4 lightColor;
		lightColor.x = _light.color.r;
		lightColor.y = _light.color.g;
		lightColor.z = _light.color.b;
		lightColor.w = _light.intensity;

		Shader.SetGlobalVector( "_LightPosSize", lightPosSize );
		Shader.SetGlobalVector( "_LightColor", lightColor );
    }
}
