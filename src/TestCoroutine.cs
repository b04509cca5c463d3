/*
 * Declares an empty MonoBehaviour with no fields or methods of its own.
 */
using UnityEngine;
using MyClasses;

public class TestCoroutine : MonoBehaviour
{
}
