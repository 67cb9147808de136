// Stand-in for NGUI's UIInput (NGUI UI toolkit): keeps the typed value; no keyboard.
using UnityEngine;

public class UIInput : MonoBehaviour
{
    string mValue = "";

    public string value { get { return mValue; } set { mValue = value ?? ""; } }
}
