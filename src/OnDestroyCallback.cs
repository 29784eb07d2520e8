/*
 * Invokes OnDestroyed, when set, as Unity destroys this component.
 */
using UnityEngine;

public class OnDestroyCallback : MonoBehaviour
{
    public System.Action OnDestroyed;
    void OnDestroy() => OnDestroyed?.Invoke();
}
