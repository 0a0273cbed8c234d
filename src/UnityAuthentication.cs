/*
 * Declares an empty MonoBehaviour with no fields or behavior.
 */
using UnityEngine;
using Unity.Services.Core;

public class UnityAuthentication : MonoBehaviour
{


}
