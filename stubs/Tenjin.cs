// Stand-in for the Tenjin attribution SDK: logs each call.
using UnityEngine;

public static class Tenjin
{
    public static BaseTenjin getInstance(string apiKey) { return new BaseTenjin(); }
}

public class BaseTenjin
{
    public void OptIn() { Debug.Log("Tenjin: OptIn"); }
    public void OptOut() { Debug.Log("Tenjin: OptOut"); }
    public void Connect() { Debug.Log("Tenjin: Connect"); }
}
