/*
 * Renders its camera manually at an interval by turning off automatic rendering and calling Render
 * from an endless coroutine.
 */
using System.Collections;
using UnityEngine;

public class SlowCamera : MonoBehaviour
{
    Camera cam;
    public float UpdateDelay = 0.5f;

    void Awake()
    {
        cam = GetComponent<Camera>();
        cam.enabled = false;
        StartCoroutine(CameraUpdate());
    }

    IEnumerator CameraUpdate()
    {
        while(true)
        {
            cam.Render();

            // UpdateDelay is read on each pass, so a change takes effect from the next wait.
            yield return new WaitForSeconds(UpdateDelay);
        }
    }
}
