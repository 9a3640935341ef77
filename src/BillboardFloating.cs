/*
 * Moves the object up and down on a sine wave around its starting height, with amplitude yHeight
 * and rate speed.
 */
using UnityEngine;
public class BillboardFloating : MonoBehaviour
{
    [SerializeField]
    private float yHeight;
    [SerializeField]
    private float speed;

    private Vector3 startCoords;

    private void Start(){
        startCoords = transform.position;
    }

    private void Update()
    {
        transform.position = new Vector3(transform.position.x, startCoords.y + (Mathf.Sin(Time.time * speed) * yHeight), transform.position.z);
    }
}
