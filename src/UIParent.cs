/*
 * Base MonoBehaviour for the mode panels; both virtual hooks do nothing unless overridden.
 */
using UnityEngine;

public class UIParent : MonoBehaviour
{
    public virtual void Initialize(Vector2 camPos)
    {
        
    }

    public virtual void Updated()
    {

    }
}
