/*
 * A MonoBehaviour whose Unity callbacks and log handler all have empty bodies, so it does nothing.
 */
using UnityEngine;

public class AppOutLog : MonoBehaviour
{
	// Use this for initialization
	void Start () {
		
	}
	
	void Update()
	{
	
	}
	
	void FixedUpdate () {
		
	}
	void HandleLog(string logString, string stackTrace, LogType type)
    {
    }
	void OnGUI()
	{
	}
}
