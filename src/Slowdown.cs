/*
 * Blocks the main thread for the configured milliseconds every frame.
 */
using System.Threading;
using UnityEngine;

public class Slowdown : MonoBehaviour
{
    public int milliseconds = 0;
	
    void Update()
    {
        Thread.Sleep(milliseconds);
    }
}
