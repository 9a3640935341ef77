// Stand-in for the laser effect script of a bought effects package; Laser.cs only declares a field of it.
using UnityEngine;

public class EGA_Laser : MonoBehaviour
{
}
