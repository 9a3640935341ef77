/*
 * Turns a UI element to face the same way as the main camera each frame, optionally keeping only
 * its yaw.
 */
using UnityEngine;

public class Billboard : MonoBehaviour
{
    private Transform cameraTransform;
    private RectTransform myTransform;

    [SerializeField] private bool onlyYAxis;

    private void Start()
    {
        cameraTransform = GameObject.FindGameObjectWithTag("MainCamera")?.transform;
        myTransform = gameObject.GetComponent<RectTransform>();
    }

    private void LateUpdate()
    {
        if (myTransform == null)
            myTransform = gameObject.GetComponent<RectTransform>();

        // Finds the camera again by tag when it is missing or inactive, so a camera switch is
        // picked up.
        if (cameraTransform == null || !cameraTransform.gameObject.activeSelf)
            cameraTransform = GameObject.FindGameObjectWithTag("MainCamera")?.transform;

        if (myTransform && cameraTransform)
        {
            // Copies the camera's forward and up, so the element stays parallel to the view plane.
            myTransform.LookAt(myTransform.position + cameraTransform.rotation * Vector3.forward, cameraTransform.rotation * Vector3.up);
            if (onlyYAxis)
            {
                myTransform.rotation = Quaternion.Euler(0,myTransform.rotation.eulerAngles.y,0);
            }
        }
    }
}
