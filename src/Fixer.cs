/*
 * Edit-mode component with no members, so it adds no behavior.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class Fixer : MonoBehaviour {
}
