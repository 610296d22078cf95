/*
 * Each frame, after Update calls, moves this object to x and y zero, keeping z.
 */
using UnityEngine;

public class SetInCenter : MonoBehaviour
{
    void Start()
    {

    }

    void Update()
    {

    }

    void LateUpdate()
    {
        gameObject.transform.position = new Vector3(0f, 0f, gameObject.transform.position.z);
    }
}
