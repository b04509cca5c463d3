/*
 * Component with no members; having it on a GameObject is its only effect.
 */
using UnityEngine;

public class MoreGamesButtonIdentifier : MonoBehaviour {
}
