/*
 * Component with an empty Start that adds no behaviour of its own.
 */
using UnityEngine;

public class GameFinish : MonoBehaviour
{
    void Start()
    {
        
    }
}
